// Stand-in for UnityEngine.AI (NavMeshAgent, OffMeshLinkData, NavMeshPathStatus): no navigation mesh is baked, the
// whole world is walkable in a straight line. SetDestination completes at once: on the next frame the agent is at the
// destination (nextPosition, and the transform when updatePosition), remainingDistance 0, pathPending false. There are
// no off-mesh links.
namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

    public struct OffMeshLinkData
    {
        public Vector3 startPos { get; internal set; }
        public Vector3 endPos { get; internal set; }
    }

    public class NavMeshAgent : Behaviour
    {
        Vector3? _nextPosition;
        Vector3 _destination;
        bool _pathPending;
        bool _hasPath;

        public float speed { get; set; } = 3.5f;
        public float acceleration { get; set; } = 8f;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float baseOffset { get; set; }
        public float stoppingDistance { get; set; }
        public int agentTypeID { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool autoTraverseOffMeshLink { get; set; } = true;
        public bool isStopped { get; set; }

        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        public bool isOnOffMeshLink { get { return false; } }
        public OffMeshLinkData currentOffMeshLinkData { get { return new OffMeshLinkData(); } }
        public bool pathPending { get { return _pathPending; } }
        public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }
        public Vector3 velocity { get { return Vector3.zero; } }

        public Vector3 nextPosition
        {
            get { return _nextPosition ?? transform.position; }
            set { _nextPosition = value; }
        }

        public Vector3 destination { get { return _hasPath ? _destination : nextPosition; } }

        public float remainingDistance
        {
            get { return _hasPath && _pathPending ? Vector3.Distance(nextPosition, _destination) : 0f; }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            _destination = target;
            _hasPath = true;
            if (!_pathPending)
            {
                _pathPending = true;
                FrameTicker.Add(Arrive);
            }
            return true;
        }

        // a Warp in between cancels the move
        bool Arrive()
        {
            if (!_pathPending || this == null) return false;
            _pathPending = false;
            _nextPosition = _destination;
            if (updatePosition) transform.position = _destination;
            return false;
        }

        public bool Warp(Vector3 newPosition)
        {
            _hasPath = false;
            _pathPending = false;
            _nextPosition = newPosition;
            transform.position = newPosition;
            return true;
        }

        // no links are ever entered
        public void CompleteOffMeshLink() { }
    }
}
