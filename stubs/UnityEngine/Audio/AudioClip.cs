// Stand-in for UnityEngine.AudioClip: a blank placeholder (no sound is loaded or played here).
namespace UnityEngine
{
    public class AudioClip : Object { }
}
