/*
 * Runs child actions, built once from the model's action keys through the handler, either one
 * after another or, when isParallel is set, all at once. Each started child's toggle joins an AND
 * toggle, and its ChangedEvent is routed to Action_ChangedEvent, which starts the next child or
 * completes the sequence once every joined toggle is true. Each play resets all child toggles and
 * refills the working list; completion rewinds the index and empties the AND toggle.
 */
using Quavinix;
using Quavinix.DecoratorMetaGame;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SequenceAction : BaseAction
{
    #region Private Variables
    /// <summary>
    /// Index of the next child to start; parallel mode advances it to Count in one pass.
    /// </summary>
    private int m_actionIndex;

    private List<BaseAction> m_actions = new List<BaseAction>();
    private List<BaseAction> m_workingActions = new List<BaseAction>();

    private AndToggle m_actionsToggle = new AndToggle();
    #endregion

    #region Constructor
    public SequenceAction(DecoratorMetaSceneSequenceActionModel data, ActionHandler handler)
    {
        _data = data;

        // Index the current action to handle
        m_actionIndex = 0;
        
        // Create the child actions
        foreach (string actionKey in data.actionKeys)
        {
            BaseAction action = handler.CreateAction(actionKey);
            // Keys for which the handler returns null are skipped, so there may be fewer children
            // than keys.
            if(action != null) m_actions.Add(action);
        }
    }
    #endregion

    #region Private Functions
    private void ResetActions()
    {
        m_actionIndex = 0;

        foreach (var action in m_actions)
        {
            if (action != null)
            {
                action.GetToggle().SetValue(false);
                continue;
            }

            foreach (var act in m_actions) {
                if (act != null) {
                    Debug.Log(act._data.Key);
                }
            }
        }
    }

    private void ResetSequence()
    {
        GetToggle().SetValue(false);

        m_workingActions.Clear();
        ResetActions();
        m_workingActions.AddRange(m_actions);
    }

    private void PlayNextAction()
    {
        DecoratorMetaSceneSequenceActionModel data = _data as DecoratorMetaSceneSequenceActionModel;
        bool isParallel = data.isParallel;
        if (isParallel)
        {
            foreach (BaseAction a in m_workingActions) {
                if (a != null) {
                    m_actionsToggle.Add(a.GetToggle());
                }
            }
            // All children start in this pass; with none, the sequence completes at once.
            for (; m_actionIndex < m_workingActions.Count; m_actionIndex++)
                ProcessNextAction(m_workingActions[m_actionIndex]);
            if (m_workingActions.Count == 0) OnActionComplete();
        }
        else if (m_actionIndex < m_workingActions.Count)
        {
            m_actionsToggle.Add(m_workingActions[m_actionIndex].GetToggle());
            ProcessNextAction(m_workingActions[m_actionIndex]);
            m_actionIndex++;
        }
        else {
            OnActionComplete();
        }
    }

    #endregion

    #region Public Inherited Functions
    public override void Internal_PlayAction()
    {
        base.Internal_PlayAction();
        ResetSequence();
        PlayNextAction();
    }
    #endregion


    #region Events
    public override void Action_ChangedEvent(Toggle toggle)
    {
        // Example: serial mode with three children. When the first finishes, the AND toggle
        // holding its toggle becomes true and the index is 1, so the second starts; its toggle,
        // reset to false, makes the AND false again until that child finishes.
        if (!m_actionsToggle.Value) return;
        if (m_actionIndex >= m_workingActions.Count) OnActionComplete();
        else PlayNextAction();
    }
    #endregion

    #region Public Functions
    public override void OnActionComplete()
    {
        m_actionIndex = 0;
        m_actionsToggle.Clear();

        base.OnActionComplete();
    }

    private void ProcessNextAction(BaseAction action)
    {
        if (action != null)
        {
            // Removing before adding keeps a single subscription per child across replays.
            action.GetToggle().ChangedEvent -= Action_ChangedEvent;
            action.GetToggle().ChangedEvent += Action_ChangedEvent;
            action.PlayAction();
        }
    }

    public override void Dispose()
    {
        base.Dispose();

        foreach (var a in m_actions) {
            a.Dispose();
        }

        m_actions.Clear();

        foreach (var a in m_workingActions) {
            a.Dispose();
        }

        m_workingActions.Clear();
    }
    #endregion
}
