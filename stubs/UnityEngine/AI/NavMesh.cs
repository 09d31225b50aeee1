// Stand-in for the engine's navigation (UnityEngine.AI). There is no baked mesh: the walkable surface is the top
// of every solid collider that physics does not move, paths are straight lines, and an agent walks straight to
// its destination at its speed.
using System;
using System.Linq;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position;
        public float distance;
    }

    public class NavMeshPath
    {
        public Vector3[] corners = Array.Empty<Vector3>();
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // The nearest point on a walkable top face, if one lies within maxDistance.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) =>
            Nearest(sourcePosition, maxDistance, out hit, out _);

        // The nearest border point of the walkable face nearest to the source.
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            if (!Nearest(sourcePosition, float.MaxValue, out hit, out Box face)) return false;
            Vector3 p = hit.position;
            float[] gaps = { p.x - face.min.x, face.max.x - p.x, p.z - face.min.z, face.max.z - p.z };
            int side = Array.IndexOf(gaps, gaps.Min());
            if (side < 2) p.x = side == 0 ? face.min.x : face.max.x; else p.z = side == 2 ? face.min.z : face.max.z;
            hit = new NavMeshHit { position = p, distance = Vector3.Distance(p, sourcePosition) };
            return true;
        }

        static bool Nearest(Vector3 source, float maxDistance, out NavMeshHit hit, out Box face)
        {
            hit = new NavMeshHit { distance = float.PositiveInfinity };
            face = default;
            foreach (var c in Physics.LiveColliders())
            {
                if (c.isTrigger || (c.attachedRigidbody is Rigidbody rb && !rb.isKinematic)) continue;
                Box b = c.WorldBox();
                var top = new Vector3(Mathf.Clamp(source.x, b.min.x, b.max.x), b.max.y, Mathf.Clamp(source.z, b.min.z, b.max.z));
                float d = Vector3.Distance(top, source);
                if (d <= maxDistance && d < hit.distance) { hit = new NavMeshHit { position = top, distance = d }; face = b; }
            }
            return hit.distance <= maxDistance;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f, angularSpeed = 120f;
        public bool isStopped;
        Vector3 target;
        bool hasTarget;

        public Vector3 destination { get => hasTarget ? target : transform.position; set { target = value; hasTarget = true; } }

        void Update()
        {
            if (!hasTarget || isStopped) return;
            Vector3 pos = transform.position, to = target - pos, flat = new Vector3(to.x, 0, to.z);
            float dist = to.magnitude, step = speed * Time.deltaTime;
            if (dist == 0f) return;
            if (flat.sqrMagnitude > 1e-6f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * Time.deltaTime);
            transform.position = dist <= step ? target : pos + to * (step / dist);
        }
    }

    public class OffMeshLink : Behaviour
    {
        public Transform endTransform;
    }
}
