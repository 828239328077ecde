// Stand-in for UnityEngine.Playables (PlayableDirector, PlayableAsset, PlayableBehaviour, PlayState): nothing is
// animated; a timeline played ends at once, so right after Play the director is paused (stopped) at time 0 with
// its asset kept.
namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public abstract class PlayableAsset : ScriptableObject { }

    public abstract class PlayableBehaviour { }

    public class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; }
        public double time { get; set; }

        // the whole timeline plays at once: the director is stopped again at its start
        public void Play(PlayableAsset asset)
        {
            playableAsset = asset;
            time = 0;
            state = PlayState.Paused;
        }
    }
}
