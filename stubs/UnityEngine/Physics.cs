// Stand-in for the engine's physics scene. Simulate runs one fixed step: forces, gravity, drag and constraints,
// bodies sliding along solid colliders (axis-aligned boxes, one axis at a time), then the collision and
// trigger messages; Raycast and OverlapSphere query the same boxes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1;
        // Skin: how near two solid boxes count as touching (triggers need a real overlap); Eps: overlap ignored when
        // sliding.
        const float Skin = 0.01f, Eps = 1e-4f, MaxSpin = 7f;
        static readonly int[] axisOrder = { 1, 0, 2 };
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static readonly HashSet<int> ignoredLayers = new HashSet<int>();
        static Dictionary<(int, int, bool), (Part a, Part b)> touching = new Dictionary<(int, int, bool), (Part, Part)>();
        static readonly HashSet<(Part, Part)> struck = new HashSet<(Part, Part)>();

        static Physics()
        {
            Loop.OnReset += () =>
            {
                touching.Clear(); ignoredLayers.Clear(); gravity = new Vector3(0, -9.81f, 0);
                Collider.all.Clear(); Rigidbody.all.Clear();
            };
        }

        class Part { public Collider c; public Rigidbody rb; public Box box; }

        // Like the project's layer collision matrix: the host sets which layers pass through each other.
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            int key = Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2);
            if (ignore) ignoredLayers.Add(key); else ignoredLayers.Remove(key);
        }
        static bool Ignored(Part a, Part b) => ignoredLayers.Count > 0 &&
            ignoredLayers.Contains(Math.Min(a.c.gameObject.layer, b.c.gameObject.layer) * 32 + Math.Max(a.c.gameObject.layer, b.c.gameObject.layer));

        public static void Simulate(float step)
        {
            Rigidbody.all.RemoveAll(r => !r.Alive);
            Collider.all.RemoveAll(c => !c.Alive);
            var bodies = Rigidbody.all.Where(r => !r.gameObject.isAsset && r.gameObject.activeInHierarchy).ToList();
            foreach (var rb in bodies) Integrate(rb, step);

            var parts = new List<Part>();
            var own = new Dictionary<Rigidbody, List<Part>>();
            var near = new Dictionary<Rigidbody, List<Part>>();
            float reach = 1f;
            foreach (var c in Collider.all)
            {
                if (!c.Live) continue;
                var p = new Part { c = c, rb = c.attachedRigidbody, box = c.WorldBox() };
                parts.Add(p);
                if (p.rb is null) continue;
                List(own, p.rb).Add(p);
                if (p.rb.Dynamic) reach = Math.Max(reach, 1f + p.rb.velocity.magnitude * step);
            }
            // Candidate pairs, sorted and swept along x: within reach of each other and at least one with a body.
            var pairs = new List<(Part a, Part b)>();
            parts.Sort((p, q) => p.box.min.x.CompareTo(q.box.min.x));
            for (int i = 0; i < parts.Count; i++)
            {
                Part a = parts[i];
                var grown = new Box(a.box.min - Vector3.one * reach, a.box.max + Vector3.one * reach);
                for (int j = i + 1; j < parts.Count && parts[j].box.min.x <= grown.max.x; j++)
                {
                    Part b = parts[j];
                    if (ReferenceEquals(a.rb, b.rb) || !grown.Overlaps(b.box, 0f) || Ignored(a, b)) continue;
                    pairs.Add((a, b));
                    if (a.rb is not null && a.rb.Dynamic && !b.c.isTrigger) List(near, a.rb).Add(b);
                    if (b.rb is not null && b.rb.Dynamic && !a.c.isTrigger) List(near, b.rb).Add(a);
                }
            }
            struck.Clear();
            foreach (var rb in bodies)
                if (!rb.Dynamic) continue;
                else if (own.TryGetValue(rb, out var mine)) Move(rb, mine, near.TryGetValue(rb, out var n) ? n : new List<Part>(), step);
                else rb.transform.position += rb.velocity * step;
            Report(pairs);
        }

        static List<Part> List(Dictionary<Rigidbody, List<Part>> d, Rigidbody rb)
        {
            if (!d.TryGetValue(rb, out var list)) d[rb] = list = new List<Part>();
            return list;
        }

        static void Integrate(Rigidbody rb, float step)
        {
            Transform t = rb.transform;
            rb.stepMove = Vector3.zero;
            if (rb.moveTarget is Vector3 target)
            {
                rb.moveTarget = null;
                if (rb.isKinematic) rb.stepMove = target - t.position;
                t.position = target;
            }
            if (rb.isKinematic)
            {
                rb.pendingVelocity = rb.pendingSpin = Vector3.zero;
                rb.stepVelocity = rb.stepMove / step;
                return;
            }
            Vector3 v = rb.velocity + rb.pendingVelocity, w = rb.angularVelocity + rb.pendingSpin;
            rb.pendingVelocity = rb.pendingSpin = Vector3.zero;
            if (rb.useGravity) v += gravity * step;
            v *= Mathf.Clamp01(1f - rb.drag * step);
            w = Vector3.ClampMagnitude(w * Mathf.Clamp01(1f - rb.angularDrag * step), MaxSpin);
            for (int i = 0; i < 3; i++)
            {
                if (((int)rb.constraints & (2 << i)) != 0) v[i] = 0;
                if (((int)rb.constraints & (16 << i)) != 0) w[i] = 0;
            }
            rb.velocity = rb.stepVelocity = v;
            rb.angularVelocity = w;
            if (w.sqrMagnitude > 1e-10f) t.rotation = Quaternion.AngleAxis(w.magnitude * step * Mathf.Rad2Deg, w) * t.rotation;
        }

        // Pushes the body out of solids it overlaps, then moves it axis by axis (y first), stopping at the first
        // solid face in the way; a body standing on a kinematic body is carried along by that body's move.
        static void Move(Rigidbody rb, List<Part> own, List<Part> solids, float step)
        {
            var mine = own.Where(p => !p.c.isTrigger).ToList();
            Vector3 shift = Vector3.zero;
            Part support = null, feet = null;
            float pressed = 0f;
            foreach (var b in mine)
                foreach (var o in solids)
                {
                    Box bb = b.box.Shift(shift);
                    if (!bb.Overlaps(o.box, -Eps)) continue;
                    int axis = 0;
                    float push = float.MaxValue;
                    for (int i = 0; i < 3; i++)
                    {
                        float up = o.box.max[i] - bb.min[i], down = bb.max[i] - o.box.min[i];
                        if (up < Math.Abs(push)) { push = up; axis = i; }
                        if (down < Math.Abs(push)) { push = -down; axis = i; }
                    }
                    shift[axis] += push;
                    Vector3 v = rb.velocity;
                    float into = -v[axis] * Math.Sign(push);
                    if (into > 0) { v[axis] = 0; rb.velocity = v; }
                    if (axis == 1 && push > 0) { support = o; feet = b; pressed += Math.Max(into, 0f); }
                }

            Vector3 d = rb.velocity * step;
            foreach (int axis in axisOrder)
            {
                float m = d[axis];
                if (axis != 1 && support?.rb != null && support.rb.isKinematic) m += support.rb.stepMove[axis];
                if (m == 0) continue;
                float towards = Math.Sign(m);
                Part hit = null, hitter = null;
                foreach (var b in mine)
                {
                    Box bb = b.box.Shift(shift);
                    foreach (var o in solids)
                    {
                        if (!Across(bb, o.box, axis)) continue;
                        if (m > 0 && bb.max[axis] <= o.box.min[axis] + Eps && bb.max[axis] + m > o.box.min[axis]) { m = o.box.min[axis] - bb.max[axis]; hit = o; hitter = b; }
                        else if (m < 0 && bb.min[axis] >= o.box.max[axis] - Eps && bb.min[axis] + m < o.box.max[axis]) { m = o.box.max[axis] - bb.min[axis]; hit = o; hitter = b; }
                    }
                }
                shift[axis] += m;
                if (hit == null) continue;
                if (hit.rb != null && hit.rb.Dynamic) struck.Add((hitter, hit));
                float removed = Stop(rb, hit, axis, towards);
                if (axis == 1 && towards < 0) { support = hit; feet = hitter; pressed += removed; }
            }

            if (support != null && pressed > 0)
            {
                Vector3 v = rb.velocity, sv = support.rb != null && support.rb.Dynamic ? support.rb.velocity : Vector3.zero;
                var slide = new Vector2(v.x - sv.x, v.z - sv.z);
                float len = slide.magnitude;
                if (len > 1e-6f)
                {
                    slide *= Math.Max(0f, len - Friction(feet.c.sharedMaterial, support.c.sharedMaterial) * pressed) / len;
                    rb.velocity = new Vector3(sv.x + slide.x, v.y, sv.z + slide.y);
                }
            }
            if (shift == Vector3.zero) return;
            rb.transform.position += shift;
            foreach (var p in own) p.box = p.box.Shift(shift);
        }

        // The two surfaces' friction: their average, or the lesser where either material asks for the minimum.
        static float Friction(PhysicMaterial a, PhysicMaterial b)
        {
            float fa = a?.dynamicFriction ?? 0.6f, fb = b?.dynamicFriction ?? 0.6f;
            // Multiply and Maximum are averaged here. Unity picks whichever mode of the two ranks
            // higher (Average, Minimum, Multiply, Maximum, in rising order). Static friction is
            // never used, so a body at rest on a surface is treated like a sliding one.
            return a?.frictionCombine == PhysicMaterialCombine.Minimum || b?.frictionCombine == PhysicMaterialCombine.Minimum ? Math.Min(fa, fb) : (fa + fb) / 2;
        }

        static bool Across(Box a, Box b, int axis)
        {
            for (int i = 0; i < 3; i++)
                if (i != axis && (a.min[i] >= b.max[i] - Eps || a.max[i] <= b.min[i] + Eps)) return false;
            return true;
        }

        // Ends the body's motion into the solid on that side (towards: +1 if the solid lies along +axis). Against
        // another moving body both take the common velocity of a perfectly inelastic hit. Returns the speed taken away.
        static float Stop(Rigidbody rb, Part o, int axis, float towards)
        {
            Vector3 v = rb.velocity;
            float before = v[axis];
            if (o.rb != null && o.rb.Dynamic)
            {
                Vector3 ov = o.rb.velocity;
                if ((v[axis] - ov[axis]) * towards <= 0) return 0;
                // Bounciness plays no part: the materials' bounciness never enters, whereas in
                // Unity a bouncy material makes bodies rebound.
                ov[axis] = v[axis] = (rb.mass * v[axis] + o.rb.mass * ov[axis]) / (rb.mass + o.rb.mass);
                o.rb.velocity = ov;
            }
            else
            {
                float ov = o.rb != null ? o.rb.stepVelocity[axis] : 0f;
                if ((v[axis] - ov) * towards <= 0) return 0;
                v[axis] = ov;
            }
            rb.velocity = v;
            return Math.Abs(before - v[axis]);
        }

        // Pairs touching now (or that met during the step) versus at the last step give Enter, Stay and Exit. A pair
        // counts when one side has a Rigidbody, and for solid pairs a non-kinematic one. Colliders gone, disabled or
        // inactive get no Exit.
        static void Report(List<(Part a, Part b)> pairs)
        {
            var now = new Dictionary<(int, int, bool), (Part a, Part b)>();
            foreach (var (a, b) in pairs)
            {
                bool trigger = a.c.isTrigger || b.c.isTrigger;
                if (!trigger && !(a.rb is not null && a.rb.Dynamic) && !(b.rb is not null && b.rb.Dynamic)) continue;
                if (!a.box.Overlaps(b.box, trigger ? 0f : Skin) && (trigger || struck.Count == 0 || !struck.Contains((a, b)) && !struck.Contains((b, a)))) continue;
                now[a.c.id < b.c.id ? (a.c.id, b.c.id, trigger) : (b.c.id, a.c.id, trigger)] = (a, b);
            }
            var before = touching;
            touching = now;
            foreach (var p in now) Send(p.Value.a, p.Value.b, before.ContainsKey(p.Key) ? "Stay" : "Enter", p.Key.Item3);
            foreach (var p in before)
                if (!now.ContainsKey(p.Key) && p.Value.a.c.Live && p.Value.b.c.Live) Send(p.Value.a, p.Value.b, "Exit", p.Key.Item3);
        }

        static void Send(Part a, Part b, string phase, bool trigger)
        {
            if (trigger) { Deliver(a, "OnTrigger" + phase, b.c); Deliver(b, "OnTrigger" + phase, a.c); }
            else { Deliver(a, "OnCollision" + phase, Hit(a, b, phase == "Exit")); Deliver(b, "OnCollision" + phase, Hit(b, a, phase == "Exit")); }
        }

        // The collision as one side sees it: the other's collider and body, the other's velocity relative to this
        // one, and one contact in the middle of the touching faces with the normal pointing toward this side.
        static Collision Hit(Part me, Part other, bool exit)
        {
            var col = new Collision { collider = other.c, rigidbody = other.rb, relativeVelocity = Velocity(other) - Velocity(me) };
            if (exit) return col;
            Vector3 lo = Vector3.Max(me.box.min, other.box.min), hi = Vector3.Min(me.box.max, other.box.max);
            int axis = 0;
            for (int i = 1; i < 3; i++) if (hi[i] - lo[i] < hi[axis] - lo[axis]) axis = i;
            var n = Vector3.zero;
            n[axis] = me.box.Center[axis] >= other.box.Center[axis] ? 1f : -1f;
            col.contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = n } };
            return col;
        }
        static Vector3 Velocity(Part p) => p.rb == null ? Vector3.zero : p.rb.stepVelocity;

        // To every MonoBehaviour, disabled ones too, on the collider's object and on its Rigidbody's object.
        static void Deliver(Part p, string message, object arg)
        {
            if (!p.c.Live) return;
            foreach (var mb in p.c.gameObject.GetComponents<MonoBehaviour>()) Messages.SendWithArg(mb, message, arg);
            if (p.rb != null && p.rb.gameObject != p.c.gameObject)
                foreach (var mb in p.rb.gameObject.GetComponents<MonoBehaviour>()) Messages.SendWithArg(mb, message, arg);
        }

        // ---------- queries ----------
        internal static IEnumerable<Collider> LiveColliders() => Collider.all.Where(c => c.Live).ToList();
        /// <summary>
        /// UseGlobal counts triggers the same as Collide. That matches Unity with
        /// queriesHitTriggers left at its default, but this stub has no such setting.
        /// </summary>
        static bool Wanted(Collider c, int mask, QueryTriggerInteraction q) =>
            (mask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        // Colliders holding the ray's origin are not hit, as in the engine.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (var c in LiveColliders())
            {
                if (!Wanted(c, layerMask, queryTriggerInteraction)) continue;
                Box b = c.WorldBox();
                if (b.Contains(origin)) continue;
                float tmin = float.NegativeInfinity, tmax = best;
                int axis = -1;
                for (int i = 0; i < 3 && tmin <= tmax; i++)
                {
                    if (Math.Abs(dir[i]) < 1e-8f)
                    {
                        if (origin[i] < b.min[i] || origin[i] > b.max[i]) tmax = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = (b.min[i] - origin[i]) / dir[i], t2 = (b.max[i] - origin[i]) / dir[i];
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > tmin) { tmin = t1; axis = i; }
                    tmax = Math.Min(tmax, t2);
                }
                if (tmin > tmax || tmin <= 0 || axis < 0) continue; // on its surface (or a box shrunk to a point there) counts as holding it
                var n = Vector3.zero;
                n[axis] = dir[axis] > 0 ? -1f : 1f;
                best = tmin;
                found = true;
                hitInfo = new RaycastHit { point = origin + dir * tmin, normal = n, distance = tmin, collider = c };
            }
            return found;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            LiveColliders().Where(c => Wanted(c, layerMask, queryTriggerInteraction) && Touches(c, position, radius)).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var c in LiveColliders())
                if (n < results.Length && Wanted(c, layerMask, queryTriggerInteraction) && Touches(c, position, radius)) results[n++] = c;
            return n;
        }

        static bool Touches(Collider c, Vector3 p, float r)
        {
            Box b = c.WorldBox();
            return (Vector3.Max(b.min, Vector3.Min(b.max, p)) - p).sqrMagnitude <= r * r;
        }
    }
}
