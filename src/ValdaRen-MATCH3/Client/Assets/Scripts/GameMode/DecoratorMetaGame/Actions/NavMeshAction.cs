/*
 * Walks a character to a destination object using its NavMeshAgent. Playing finds the agent and an
 * optional locomotion player under the target, applies the model's speed and run flag, subscribes
 * to the destination's CheckpointHandler, and sets the agent's destination. Reaching the
 * checkpoint calls OnActionComplete, which restores the saved speed, turns running off and
 * unsubscribes. A missing piece, or an agent that is off the mesh or inactive, ends the action at
 * once.
 */
using Quavinix.DecoratorMetaGame;
using UnityEngine;
using UnityEngine.AI;

public class NavMeshAction : BaseAction
{
    private GameObject _target;
    private GameObject _destination;
    private NavMeshAgent _agent;
    private LocomotionPlayer _locomotionPlayer;
    private bool _allowRun;
    /// <summary>
    /// The agent's speed before this action, restored on completion.
    /// </summary>
    private float _startSpeed = 1.0f;
    private float _speed;
    private CheckpointHandler _handler;

    public NavMeshAction(DecoratorMetaSceneSequenceNavMeshActionModel data)
    {
        _data = data;
        _target = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.TargetObjectKey);
        _destination = DecoratorMetaPlayer.Instance.View.Factory.RequestAsset(data.DestinationObjectKey);
        _allowRun = data.ShouldRun;
        _speed = data.Speed;
    }

    public override void Internal_PlayAction()
    {
        if (_target != null)
        {
            // Passing true also finds disabled agents; the isActiveAndEnabled check below then
            // rejects them.
            _agent = _target.GetComponentInChildren<NavMeshAgent>(true);
            _locomotionPlayer = _target.GetComponentInChildren<LocomotionPlayer>();

            if (_agent != null)
            {
                _startSpeed = _agent.speed;
                // A speed of 0 or less keeps the agent's own speed.
                if (_speed > 0)
                    _agent.speed = _speed;
            }
        }

        if(_destination != null)
        {
            _handler = _destination.GetComponent<CheckpointHandler>();
        }

        if (_target == null || _destination == null || _agent == null || _handler == null)
        {
            OnActionComplete();
            return;
        }

        if (!_agent.isOnNavMesh || !_agent.isActiveAndEnabled)
        {
            OnActionComplete();
            return;
        }

        if(_locomotionPlayer != null)
        {
            _locomotionPlayer.AllowRunning = _allowRun;
        }

        GetToggle().SetValue(false);

        AddCheckPointHandlerEvent(_handler);

        _agent.SetDestination(_destination.transform.position);
    }

    public void AddCheckPointHandlerEvent(CheckpointHandler handler)
    {
        if (handler != null)
        {
            handler.OnCheckpointReached += OnReached;
        }
    }

    public void RemoveCheckPointHandlerEvent(CheckpointHandler handler)
    {
        if (handler != null)
        {
            handler.OnCheckpointReached -= OnReached;
        }
    }

    public void OnReached()
    {
        OnActionComplete();
    }

    /// <summary>
    /// Runs on every completion path, including the early exits, so the speed is restored even
    /// then; with no handler the unsubscribe does nothing.
    /// </summary>
    public override void OnActionComplete()
    {
        if (_agent != null)
        {
            _agent.speed = _startSpeed;
        }

        if(_locomotionPlayer != null)
        {
            _locomotionPlayer.AllowRunning = false;
        }

        RemoveCheckPointHandlerEvent(_handler);
        base.OnActionComplete();
    }
}
