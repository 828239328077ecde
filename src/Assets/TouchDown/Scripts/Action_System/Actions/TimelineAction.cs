/*
 * Plays a timeline on a scene object's CustomPlayableDirector as a sequence action. The target
 * object is requested and the timeline loaded at construction; the bundle name is "meta" plus the
 * scene key with underscores removed and lowercased, so a key "Zone_A" gives "metazonea".
 */
using Quavinix.DecoratorMetaGame;
using UnityEngine;
using UnityEngine.Timeline;
using Quavinix;
using UnityEngine.Playables;

public class TimelineAction : BaseAction
{
    #region Private Variables
    private TimelineAsset _timelineClip;
    private GameObject _targetObject;

    private CustomPlayableDirector _director;
    #endregion

    #region Constructor
    public TimelineAction(DecoratorMetaSceneSequenceTimelineActionModel data)
    {
        _data = data;
        _targetObject = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.TargetObjectKey, null, null, string.Empty);
        _timelineClip = AssetManager.LoadAsset<TimelineAsset>("meta" + DecoratorMetaPlayer.Instance.Scene.Key.Replace("_", string.Empty).ToLower(), data.AssetKey);
    }
    #endregion

    #region Public Inherited Functions
    public override void Internal_PlayAction()
    {
        GetToggle().SetValue(false);

        if (!_targetObject)
        {
            OnActionComplete();
            return;
        }

        _director = _targetObject.GetComponent<CustomPlayableDirector>();

        if (!_director)
        {
            OnActionComplete();
            return;
        }

        // Completion waits for OnGraphComplete, whose handler unsubscribes before completing; a
        // missing object or director completes at once.
        _director.OnGraphComplete += Action_ChangedEvent;

        _director.GetDirector().playableAsset = _timelineClip;
        _director.GetDirector().Play(_timelineClip);
    }
    #endregion

    #region Events
    public void Action_ChangedEvent()
    {
        _director.OnGraphComplete -= Action_ChangedEvent;
        base.OnActionComplete();
    }
    #endregion
}
