// Stand-in for Unity's physics: box colliders, raycasts, trigger enter/exit, rigidbody integration, layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public struct RaycastHit
{
    public Transform transform;
    public Collider collider;
    public Vector3 point, normal;
    public float distance;
}

public struct ContactPoint
{
    public Vector3 point, normal;
}

public class Collision
{
    public ContactPoint[] contacts = new ContactPoint[0];
}

public struct LayerMask
{
    internal static readonly Dictionary<int, string> _names = new() { [0] = "Default", [1] = "TransparentFX", [2] = "Ignore Raycast", [4] = "Water", [5] = "UI" };

    public static int NameToLayer(string name) => _names.Where(p => p.Value == name).Select(p => p.Key).DefaultIfEmpty(-1).First();
    public static int GetMask(params string[] names) => names.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
}

public class PhysicMaterial : Object { }

public class Collider : Component
{
    public bool enabled { get; set; } = true;
    public bool isTrigger { get; set; }
    public PhysicMaterial sharedMaterial { get; set; }
    public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    protected virtual Vector3 Center => Vector3.zero;
    protected virtual Vector3 Size => Vector3.one;

    /// <summary>
    /// Unity's bounds encloses the collider as it is rotated in world space. This one ignores
    /// rotation, and every collider other than a box, including spheres and capsules, is a unit box
    /// around its origin scaled by lossyScale. ClosestPoint clamps to that same box.
    /// </summary>
    public Bounds bounds
    {
        get
        {
            var s = Vector3.Scale(transform.lossyScale, Size);
            return new Bounds(transform.TransformPoint(Center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
        }
    }

    public Vector3 ClosestPoint(Vector3 p)
    {
        Vector3 lo = bounds.min, hi = bounds.max;
        return new Vector3(Mathf.Clamp(p.x, lo.x, hi.x), Mathf.Clamp(p.y, lo.y, hi.y), Mathf.Clamp(p.z, lo.z, hi.z));
    }
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
    protected override Vector3 Center => center;
    protected override Vector3 Size => size;
}

public class SphereCollider : Collider { }
public class CapsuleCollider : Collider { }
public class MeshCollider : Collider { }
public class WheelCollider : Collider { }

[Flags]
public enum RigidbodyConstraints
{
    FreezeRotationX = 16,
    FreezeRotationY = 32,
    FreezeRotationZ = 64,
    FreezeRotation = 112
}

public enum ForceMode
{
    Force = 0,
    VelocityChange = 2
}

public class Rigidbody : Component
{
    Vector3 _acceleration, _angularAcceleration;

    public float mass { get; set; } = 1f;
    public bool isKinematic { get; set; }
    public bool useGravity { get; set; } = true;
    public Vector3 velocity { get; set; }
    public Vector3 angularVelocity { get; set; }
    public RigidbodyConstraints constraints { get; set; }

    public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
    public void AddForce(Vector3 force, ForceMode mode) => velocity += Apply(force, mode, ref _acceleration);
    public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += Apply(torque, mode, ref _angularAcceleration);

    // A force is summed for the next fixed step; a velocity change applies at once.
    Vector3 Apply(Vector3 f, ForceMode mode, ref Vector3 continuous)
    {
        if (mode == ForceMode.Force)
        {
            continuous += f / mass;
            return Vector3.zero;
        }
        return f;
    }

    internal void Step(float dt)
    {
        if (!isKinematic)
        {
            velocity = (velocity + (_acceleration + (useGravity ? Physics.gravity : Vector3.zero)) * dt);
            // Unity's defaults: at most 7 rad/s, angular drag 0.05.
            angularVelocity = Vector3.ClampMagnitude(angularVelocity + _angularAcceleration * dt, 7f) * Math.Max(0f, 1f - 0.05f * dt);
            transform.position += velocity * dt;
            var c = constraints;
            var w = Vector3.Scale(angularVelocity, new Vector3(c.HasFlag(RigidbodyConstraints.FreezeRotationX) ? 0 : 1, c.HasFlag(RigidbodyConstraints.FreezeRotationY) ? 0 : 1, c.HasFlag(RigidbodyConstraints.FreezeRotationZ) ? 0 : 1));
            transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;
        }
        _acceleration = _angularAcceleration = Vector3.zero;
    }
}

public static class Physics
{
    public const int DefaultRaycastLayers = ~(1 << 2);
    static readonly HashSet<(Collider, Collider)> _ignored = new();
    static HashSet<(Collider, Collider)> _touching = new();

    public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

    public static void IgnoreCollision(Collider a, Collider b)
    {
        _ignored.Add((a, b));
        _ignored.Add((b, a));
    }

    static List<Collider> Colliders() => EngineHost.Find(typeof(Collider)).Cast<Collider>().Where(c => c.enabled).ToList();

    /// <summary>
    /// This tests each enabled collider's axis-aligned bounds, not its real shape as Unity does, so
    /// rotated boxes and non-box colliders are hit wherever their bounds are.
    /// </summary>
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
    {
        hitInfo = default;
        var dir = direction.normalized;
        foreach (var c in Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
        {
            if (Intersect(c.bounds, origin, dir, out var t, out var normal) && t <= maxDistance)
            {
                maxDistance = t;
                var rb = c.attachedRigidbody;
                hitInfo = new RaycastHit { collider = c, transform = rb ? rb.transform : c.transform, point = origin + dir * t, normal = normal, distance = t };
            }
        }
        return hitInfo.collider != null;
    }

    static float At(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

    // Slab test; a ray starting inside a box does not hit it, as in Unity.
    static bool Intersect(Bounds b, Vector3 o, Vector3 d, out float near, out Vector3 normal)
    {
        near = float.NegativeInfinity;
        var far = float.PositiveInfinity;
        normal = Vector3.zero;
        for (var i = 0; i < 3; i++)
        {
            float oi = At(o, i), di = At(d, i), t1 = (At(b.min, i) - oi) / di, t2 = (At(b.max, i) - oi) / di;
            if (di == 0f)
            {
                if (oi < At(b.min, i) || oi > At(b.max, i))
                {
                    return false;
                }
                continue;
            }
            if (Math.Min(t1, t2) > near)
            {
                near = Math.Min(t1, t2);
                normal = new Vector3(i == 0 ? -Math.Sign(di) : 0, i == 1 ? -Math.Sign(di) : 0, i == 2 ? -Math.Sign(di) : 0);
            }
            far = Math.Min(far, Math.Max(t1, t2));
        }
        return near <= far && near > 0f;
    }

    /// <summary>
    /// Unity sends trigger messages only when one collider of the pair has a Rigidbody, and it also
    /// sends OnTriggerStay and collision messages. This stub pairs any two enabled colliders on
    /// different objects when one is a trigger, and it resolves no contacts.
    /// </summary>
    internal static void Step(float dt)
    {
        foreach (Rigidbody rb in EngineHost.Find(typeof(Rigidbody)).ToList())
        {
            rb.Step(dt);
        }
        var all = Colliders();
        var now = new HashSet<(Collider, Collider)>();
        for (var i = 0; i < all.Count; i++)
        {
            for (var j = i + 1; j < all.Count; j++)
            {
                Collider a = all[i], b = all[j];
                if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && !_ignored.Contains((a, b)) && a.bounds.Intersects(b.bounds) && now.Add((a, b)) && !_touching.Contains((a, b)))
                {
                    Notify(a, b, "OnTriggerEnter");
                }
            }
        }
        foreach (var (a, b) in _touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2))
        {
            Notify(a, b, "OnTriggerExit");
        }
        _touching = now;
    }

    static void Notify(Collider a, Collider b, string message)
    {
        a.gameObject.SendMessage(message, b);
        b.gameObject.SendMessage(message, a);
    }

    internal static void Reset()
    {
        _ignored.Clear();
        _touching.Clear();
    }
}
