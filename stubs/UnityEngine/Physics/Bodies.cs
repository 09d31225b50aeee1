// Stand-in for the engine's physics components: Rigidbody, the colliders (as axis-aligned boxes), Collision and
// ContactPoint. Physics.Simulate moves the bodies and sends the collision and trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> all = new List<Rigidbody>();
        public Rigidbody() { all.Add(this); }

        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool useGravity = true, isKinematic;
        public Vector3 velocity, angularVelocity;
        public RigidbodyConstraints constraints;
        internal Vector3 pendingVelocity, pendingSpin, stepMove, stepVelocity;
        internal Vector3? moveTarget;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        // Forces are gathered until the next physics step, as the engine does. Torque turns as if the inertia
        // equalled the mass.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => pendingVelocity += Change(force, mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => pendingSpin += Change(torque, mode);
        Vector3 Change(Vector3 f, ForceMode mode) => mode switch
        {
            ForceMode.Force => f * (Time.fixedDeltaTime / mass),
            ForceMode.Acceleration => f * Time.fixedDeltaTime,
            ForceMode.Impulse => f / mass,
            _ => f
        };

        // Falls off linearly to nothing at the radius (a radius of 0 reaches everywhere at full force); the
        // upwards modifier lowers the apparent centre of the explosion.
        public void AddExplosionForce(float force, Vector3 explosionPosition, float radius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            explosionPosition.y -= upwardsModifier;
            Vector3 d = transform.position - explosionPosition;
            float dist = d.magnitude;
            if (radius > 0 && dist > radius) return;
            AddForce((dist > 1e-5f ? d / dist : Vector3.up) * (force * (radius > 0 ? 1f - dist / radius : 1f)), mode);
        }

        public void MovePosition(Vector3 target) => moveTarget = target;
        internal bool Dynamic => !isKinematic;
    }

    public enum PhysicMaterialCombine { Average, Minimum }

    // A collider's surface: how much it grips what slides on it (no material: the default, 0.6).
    public class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;
        public PhysicMaterialCombine frictionCombine;
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        public Collider() { all.Add(this); }

        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;
        public Bounds bounds { get { var b = WorldBox(); return new Bounds((b.min + b.max) * 0.5f, b.max - b.min); } }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    foreach (var c in t.gameObject.components)
                        if (c is Rigidbody rb && rb.Alive) return rb;
                return null;
            }
        }

        internal bool Live => enabled && Alive && !gameObject.isAsset && gameObject.activeInHierarchy;

        internal virtual Box WorldBox() => Oriented(Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f));

        internal Box Oriented(Vector3 center, Vector3 half)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            Quaternion r = t.rotation;
            Vector3 c = t.position + r * Vector3.Scale(s, center);
            Vector3 ax = r * new Vector3(Math.Abs(s.x * half.x), 0, 0), ay = r * new Vector3(0, Math.Abs(s.y * half.y), 0),
                    az = r * new Vector3(0, 0, Math.Abs(s.z * half.z));
            var e = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Box(c - e, c + e);
        }
        internal Box Ball(Vector3 center, float radius)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = transform.TransformPoint(center), e = new Vector3(r, r, r);
            return new Box(c - e, c + e);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Box WorldBox() => Oriented(center, size * 0.5f);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override Box WorldBox() => Ball(center, radius);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override Box WorldBox()
        {
            var half = new Vector3(radius, radius, radius);
            half[direction] = Math.Max(height * 0.5f, radius);
            return Oriented(center, half);
        }
    }

    // The box around the mesh of the object's MeshFilter, or the unit cube without one.
    public class MeshCollider : Collider
    {
        internal override Box WorldBox() => GetComponent<MeshFilter>()?.mesh is Mesh m ? Oriented(m.bounds.center, m.bounds.extents) : base.WorldBox();
    }

    public class WheelCollider : Collider
    {
        public float radius = 0.5f;
        internal override Box WorldBox() => Ball(Vector3.zero, radius);
        /// <summary>
        /// Returns the transform's own position and rotation. Unity's GetWorldPose gives the
        /// wheel's pose after suspension travel and spin, so a wheel model that follows it here
        /// never bounces or turns.
        /// </summary>
        public void GetWorldPose(out Vector3 pos, out Quaternion quat) { pos = transform.position; quat = transform.rotation; }
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = Array.Empty<ContactPoint>();
        public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider.gameObject;
    }

    internal struct Box
    {
        public Vector3 min, max;
        public Box(Vector3 min, Vector3 max) { this.min = min; this.max = max; }
        public Vector3 Center => (min + max) * 0.5f;
        public Box Shift(Vector3 d) => new Box(min + d, max + d);
        public bool Overlaps(Box o, float tol) =>
            min.x < o.max.x + tol && max.x > o.min.x - tol && min.y < o.max.y + tol && max.y > o.min.y - tol &&
            min.z < o.max.z + tol && max.z > o.min.z - tol;
        public bool Contains(Vector3 p) => p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;
    }
}
