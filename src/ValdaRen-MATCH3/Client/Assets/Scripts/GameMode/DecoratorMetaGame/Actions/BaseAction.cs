/*
 * Common base for scene actions. PlayAction logs and records the start, then runs
 * Internal_PlayAction either at once or after the model's Delay through a DelayToggle. Subclasses
 * call OnActionComplete when they finish; it defers to the next frame, where DelayedOnComplete
 * fires ActionComplete only while the action toggle is still false and then sets the toggle to
 * true. Repeated completion calls in one play therefore fire the delegate once. Dispose and Stop
 * drop the delegate and destroy any audio the action started.
 */
using System;
using Quavinix;
using Quavinix.DecoratorMetaGame;
using UnityEngine;
using UnityEngine.Playables;

public class BaseAction: PlayableBehaviour, IDisposable
{
    /// <summary>
    /// The single completion delegate; ActionHandler subscribes to it, and Dispose and Stop set it
    /// to null.
    /// </summary>
    public System.Action ActionComplete;
    public DecoratorMetaSceneSequenceBaseActionModel _data { get; protected set; }
    protected DelayToggle m_delayToggle;
    /// <summary>
    /// False while running and true once completion has fired; subclasses reset it through
    /// GetToggle when they start.
    /// </summary>
    protected BoolToggle m_actionToggle = new BoolToggle(false);
    protected AudioObject m_audioObject = null;

    public BaseAction()
    {
        // A default model gives a plain action a Key and an ActionType for logging; subclass
        // constructors replace _data.
        _data = new DecoratorMetaSceneSequenceBaseActionModel();
    }

    public void PlayAction()
    {
        Log.Show(Log.SEQUENCE_ACTION_CHANNEL, $"Action Started - {"Type:" + _data.ActionType.ToString() + "Action"}, Key:{_data.Key}, ");
        SequenceTimelineDebugger.LogAction(this);

        // A delay of 0 or less runs the action immediately, inside this call.
        if (_data.Delay > 0)
        {
            m_delayToggle = new DelayToggle(_data.Delay);
            m_delayToggle.StartDelay(OnDelayComplete);
        }
        else
        {
            Internal_PlayAction();
        }
	}

    public virtual void OnDelayComplete()
    {
        Internal_PlayAction();
    }

    public virtual void Internal_PlayAction()
    {
        TryPlayAudioForSequence();
    }

    private void TryPlayAudioForSequence()
    {
        // Audio is found by naming convention: key "Intro" looks for "SFX_Intro". If no such
        // object exists, no sound plays.
        GameObject obj = DecoratorMetaPlayer.Instance.View.Factory.RequestAudioObject("SFX_" + _data.Key, null);
        if (obj)
        {
            BundledAudioItem item = obj.GetComponent<BundledAudioItem>();
            if (item != null)
            {
                item.CategoryName = "SFX";
                item.AddToCategory();
                m_audioObject = AudioController.Play(item.AudioItem.Name);
            }
        }
    }

    /// <summary>
    /// Toggle change handler; only a change to true completes the action.
    /// </summary>
    public virtual void Action_ChangedEvent(Toggle toggle)
    {
        if (!toggle.Value)
            return;

        OnActionComplete();
    }

    public virtual void OnActionComplete()
    {
        // Completion runs on the next frame instead of inside the caller's stack.
        Updater.ExecuteNextFrame(DelayedOnComplete);
    }

    public virtual void Stop()
    {
        Dispose();
        ActionComplete = null;
        m_delayToggle = null;
    }

    public BoolToggle GetToggle()
    {
        return m_actionToggle;
    }

    private void DelayedOnComplete()
    {
        // Guard against repeated completion: once the toggle is true, further calls do nothing
        // until a subclass resets it.
        if (m_actionToggle == false)
        {
            Log.Show(Log.SEQUENCE_ACTION_CHANNEL, "Action Completed - " + _data.Key);
            m_actionToggle.SetValue(true);

            if (ActionComplete != null)
            {
                ActionComplete();
            }
        }
    }

    public virtual void Dispose()
    {
        ActionComplete = null;
        if(m_audioObject != null)
        {
            GameObject.DestroyObject(m_audioObject);
        }
        m_audioObject = null;
    }
}
