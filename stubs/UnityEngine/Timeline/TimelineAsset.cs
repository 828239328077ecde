// Stand-in for UnityEngine.Timeline.TimelineAsset: a blank placeholder timeline (see PlayableDirector).
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    /// <summary>
    /// Has no tracks or duration, unlike Unity's TimelineAsset.
    /// </summary>
    public class TimelineAsset : PlayableAsset { }
}
