/*
 * Plays audioAsset once through AudioController's global audio when PlayAudio is called.
 */
using UnityEngine;

public class ButtonPlayAudio : MonoBehaviour
{
	public AudioClip audioAsset;
	
	public void PlayAudio()
	{
		AudioController.Instance.PlayOneShotOnGlobalAudio(audioAsset, false);
	}
}
