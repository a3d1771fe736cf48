// Stand-in for the engine's navigation (UnityEngine): one flat navmesh that holds every point, so a
// path is the straight line from start to end, and a NavMeshAgent drives its transform along it.
namespace UnityEngine {
    public enum NavMeshPathStatus {
        PathComplete = 0,
        PathInvalid = 2
    }

    public struct NavMeshHit {
        public Vector3 position;
    }

    public sealed class NavMeshPath {
        private Vector3[] _corners = new Vector3[0];

        public NavMeshPathStatus status { get; private set; } = NavMeshPathStatus.PathInvalid;
        public Vector3[] corners { get { return (Vector3[]) _corners.Clone(); } }

        internal void Set(Vector3 start, Vector3 end) {
            _corners = new[] { start, end };
            status = NavMeshPathStatus.PathComplete;
        }

        public void ClearCorners() {
            _corners = new Vector3[0];
            status = NavMeshPathStatus.PathInvalid;
        }
    }

    public static class NavMesh {
        public const int AllAreas = -1;

        /// <summary>
        /// This always succeeds and returns the source point itself, ignoring maxDistance and
        /// areaMask; Unity returns false when no navmesh lies within maxDistance.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask) {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) {
            path.Set(sourcePosition, targetPosition);
            return true;
        }
    }

    /// <summary>Each frame after Update it turns its velocity toward the destination within its
    /// acceleration, faces its velocity within its angular speed and stops on arrival.</summary>
    public class NavMeshAgent : Behaviour {
        private bool _stopped;
        private Vector3 _destination;

        public float speed = 3.5f;
        public float acceleration = 8f;
        public float angularSpeed = 120f;
        public bool updatePosition = true;
        public bool updateRotation = true;

        public Vector3 velocity { get; private set; }
        public bool hasPath { get; private set; }
        /// <summary>
        /// This is always false because SetDestination makes the path at once, whereas Unity may
        /// compute the path over later frames with pathPending true meanwhile.
        /// </summary>
        public bool pathPending { get { return false; } }
        public bool isPathStale { get { return false; } }
        public NavMeshPathStatus pathStatus { get { return path.status; } }
        public Vector3 steeringTarget { get { return hasPath ? _destination : transform.position; } }

        public NavMeshPath path {
            get {
                NavMeshPath current = new NavMeshPath();
                if (hasPath) {
                    NavMesh.CalculatePath(transform.position, _destination, NavMesh.AllAreas, current);
                }
                return current;
            }
        }

        public bool SetDestination(Vector3 target) {
            _destination = target;
            hasPath = true;
            return true;
        }

        public void Stop() {
            _stopped = true;
            velocity = Vector3.zero;
        }

        public void Resume() {
            _stopped = false;
        }

        public void Move(Vector3 offset) {
            if (updatePosition) {
                transform.position += offset;
            }
        }

        internal void Step(float deltaTime) {
            if (!hasPath || _stopped) {
                return;
            }
            Vector3 toTarget = _destination - transform.position;
            toTarget.y = 0f;
            if (toTarget.magnitude <= velocity.magnitude * deltaTime) {
                Move(toTarget);
                hasPath = false;
                velocity = Vector3.zero;
                return;
            }
            velocity = Vector3.MoveTowards(velocity, toTarget.normalized * speed, acceleration * deltaTime);
            Move(velocity * deltaTime);
            if (updateRotation && velocity.sqrMagnitude > 1e-6f) {
                transform.forward = Vector3.RotateTowards(transform.forward, velocity, angularSpeed * Mathf.Deg2Rad * deltaTime, 0f);
            }
        }
    }
}
