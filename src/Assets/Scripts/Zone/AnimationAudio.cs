/*
 * Plays named audio items through AudioController. Sound effects are first added to the "SFX"
 * category, and music is started with PlayMusic.
 */
using UnityEngine;

public class AnimationAudio : MonoBehaviour 
{
	public void PlaySFX(string audioItemName) 
	{
		AudioItem clip = AudioController.GetAudioItem(audioItemName);
		
		if (clip == null)
		{
			return;
		}
		
		AudioCategory category = AudioController.GetCategory("SFX");
		AudioController.AddToCategory(category, clip);
		AudioController.Play(clip.Name);
	}
	
	public void PlayMusic(string audioItemName)
	{
		AudioController.PlayMusic(audioItemName, 1.0f, 0.0f, 0.0f);
	}
}
