/*
 * Both methods use the controller's own AudioSource and add one on first use. Looping playback
 * sets the clip on the source and loops it. A one-shot plays over whatever the source is already
 * playing and leaves the clip and loop setting alone. Stopping clears loop and stops the source.
 */
using UnityEngine;

//Plays loose clips (not audio items) on one global AudioSource kept on the AudioController
public static class AudioControllerExtensions
{
	public static void PlayOneShotOnGlobalAudio(this AudioController controller, AudioClip clip, bool loop = false)
	{
		AudioSource source = GetGlobalAudioSource(controller);
		if (loop)
		{
			source.clip = clip;
			source.loop = true;
			source.Play();
		}
		else
		{
			source.PlayOneShot(clip);
		}
	}

	public static void StopLoopOnGlobalAudio(this AudioController controller)
	{
		AudioSource source = GetGlobalAudioSource(controller);
		source.loop = false;
		source.Stop();
	}

	private static AudioSource GetGlobalAudioSource(AudioController controller)
	{
		AudioSource source = controller.GetComponent<AudioSource>();
		if (source == null)
		{
			source = controller.gameObject.AddComponent<AudioSource>();
		}
		return source;
	}
}
