// Stand-in for UnityEngine.AudioSource: nothing is heard; it keeps its clip and loop setting and logs what it plays.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }

        public void Play()
        {
            Debug.Log("[AudioSource] Play: " + (clip != null ? clip.name : "(no clip)") + (loop ? " (loop)" : ""));
        }

        public void PlayOneShot(AudioClip clip)
        {
            Debug.Log("[AudioSource] PlayOneShot: " + (clip != null ? clip.name : "(no clip)"));
        }

        public void Stop()
        {
            Debug.Log("[AudioSource] Stop");
        }
    }
}
