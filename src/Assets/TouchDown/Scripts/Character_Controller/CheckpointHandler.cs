/*
 * Raises OnCheckpointReached on every physics step in which a NavMeshAgent rests inside the small
 * trigger sphere that Initialize adds: the agent must be active, on the NavMesh and stopped, with
 * a complete path and at most 0.01 remaining distance. Because OnTriggerStay repeats, listeners
 * get the event again on each step while these conditions hold.
 */
using Quavinix.DecoratorMetaGame;
using System;
using UnityEngine;
using UnityEngine.AI;

public class CheckpointHandler : MonoBehaviour
{
    #region Public Variables
    public event Action OnCheckpointReached;
    public AnchorModel.CheckpointType _checkPointType;
    #endregion

    #region Public Functions
    public void Initialize()
    {
        SphereCollider collider = gameObject.AddComponent<SphereCollider>();
        collider.radius = 0.25f;
        collider.isTrigger = true;
    }
    #endregion

    #region Unity Functions
    private void OnTriggerStay(Collider other)
    {
        NavMeshAgent agent = other.gameObject.GetComponent<NavMeshAgent>();
        if (agent != null && agent.isActiveAndEnabled && agent.isOnNavMesh)
        {
            float rDistance = agent.remainingDistance;

            if (agent.isStopped && agent.pathStatus == NavMeshPathStatus.PathComplete && rDistance <= 0.01f)
            {
                if (OnCheckpointReached != null)
                    OnCheckpointReached();
            }
        }
    }
    #endregion
}
