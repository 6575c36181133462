// Stand-in for the Unity engine (UnityEngine): plain 2D physics on axis-aligned boxes, the camera and
// keyboard and mouse input as the example feeds it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's 2D physics, camera and input with axis-aligned boxes. Each Physics2D.Step
    /// applies gravity to bodies, moves them one axis at a time out of solid colliders, and sends
    /// OnTriggerEnter2D for new trigger overlaps. Input keeps held keys and clears presses at frame
    /// end.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        /// <summary>
        /// A collider other than a box has zero-size bounds at its position here, unlike Unity,
        /// which measures the real shape.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal bool Active => this && enabled && gameObject.activeInHierarchy && !gameObject.isAsset;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        public Vector2 offset;

        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                // Rotation is ignored here, while Unity's bounds grow to enclose a rotated box.
                return new Bounds(transform.position + (Vector3)offset,
                    new Vector3(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y), 0f));
            }
        }
    }

    /// <summary>
    /// Falls under gravity each fixed step and stops against colliders that have no body of their own.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1f;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);

        private static HashSet<(Collider2D, Collider2D)> touching = new();

        private static List<Collider2D> Colliders() =>
            Loop.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Collider2D>().Where(c => c.Active).ToList();

        private static bool InMask(Collider2D c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

        /// <summary>
        /// The angle argument is ignored here, unlike Unity, which rotates the box by it.
        /// </summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask)
        {
            var box = new Bounds(point, size);
            return Colliders().FirstOrDefault(c => InMask(c, layerMask) && c.bounds.Intersects(box));
        }

        /// <summary>
        /// Sweeps a circle (as its bounding square) along direction and returns the nearest collider it
        /// touches; one it starts inside is hit at distance 0.
        /// </summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            var best = new RaycastHit2D { distance = float.MaxValue };
            foreach (var c in Colliders().Where(c => InMask(c, layerMask)))
            {
                var b = c.bounds;
                float enter = 0f, exit = distance;
                if (!Slab(origin.x, direction.x, b.min.x - radius, b.max.x + radius, ref enter, ref exit) ||
                    !Slab(origin.y, direction.y, b.min.y - radius, b.max.y + radius, ref enter, ref exit) ||
                    enter >= best.distance)
                    continue;
                best = new RaycastHit2D { collider = c, distance = enter };
            }
            return best.collider ? best : default;
        }

        private static bool Slab(float o, float d, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }

        internal static void Clear() => touching.Clear();

        internal static void Step(float dt)
        {
            var colliders = Colliders();
            var solids = colliders.Where(c => !c.isTrigger && c.attachedRigidbody == null).ToList();
            foreach (var rb in Loop.Objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Rigidbody2D>()).Where(r => r).ToList())
            {
                // Only the y part of gravity is applied here, while Unity applies the whole
                // gravity vector.
                rb.velocity = new Vector2(rb.velocity.x, rb.velocity.y + gravity.y * rb.gravityScale * dt);
                var body = rb.GetComponent<Collider2D>();
                if (body && body.Active && !body.isTrigger)
                {
                    MoveAxis(rb, body, solids, rb.velocity.x * dt, true);
                    MoveAxis(rb, body, solids, rb.velocity.y * dt, false);
                }
                else rb.transform.position += (Vector3)(rb.velocity * dt);
            }

            // A pair starts touching when a collider overlaps a trigger and a body is involved.
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject &&
                        (a.attachedRigidbody || b.attachedRigidbody) && a.bounds.Intersects(b.bounds))
                        now.Add((a, b));
                }
            // Only OnTriggerEnter2D is sent here; Unity also sends OnTriggerStay2D and
            // OnTriggerExit2D.
            var entered = now.Where(p => !touching.Contains(p)).ToList();
            touching = now;
            foreach (var (a, b) in entered)
            {
                if (a.Active && b.Active) Loop.SendToObject(a.gameObject, "OnTriggerEnter2D", b);
                if (a.Active && b.Active) Loop.SendToObject(b.gameObject, "OnTriggerEnter2D", a);
            }
        }

        private static void MoveAxis(Rigidbody2D rb, Collider2D body, List<Collider2D> solids, float delta, bool xAxis)
        {
            if (delta == 0f) return;
            var move = xAxis ? new Vector3(delta, 0f) : new Vector3(0f, delta);
            rb.transform.position += move;
            foreach (var s in solids)
            {
                Bounds me = body.bounds, other = s.bounds;
                if (s == body || !me.Intersects(other)) continue;
                float push = xAxis
                    ? (delta > 0f ? other.min.x - me.max.x : other.max.x - me.min.x)
                    : (delta > 0f ? other.min.y - me.max.y : other.max.y - me.min.y);
                rb.transform.position += xAxis ? new Vector3(push, 0f) : new Vector3(0f, push);
                rb.velocity = xAxis ? new Vector2(0f, rb.velocity.y) : new Vector2(rb.velocity.x, 0f);
            }
        }
    }

    /// <summary>
    /// An orthographic camera looking at a 1920 by 1080 screen.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect => 1920f / 1080f;

        public static Camera main => Object.FindObjectsOfType<Camera>(false).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x / 1920f - 0.5f) * 2f * orthographicSize * aspect,
                c.y + (p.y / 1080f - 0.5f) * 2f * orthographicSize, p.z);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        A = 97,
        D = 100,
        RightArrow = 275,
        LeftArrow = 276,
        LeftShift = 304,
        Mouse0 = 323,
        Mouse1 = 324,
    }

    /// <summary>
    /// Keys and mouse as the example holds them; a press reads as down for the frame after it.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new(), down = new();

        public static Vector3 mousePosition { get; set; }

        /// <summary>
        /// For the example: a key or mouse button (Mouse0) goes down or up.
        /// </summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed) held.Remove(key);
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        /// <summary>
        /// Any axis other than Horizontal reads 0 here, while Unity reads its configured axes, such
        /// as Vertical, and throws for unknown names.
        /// </summary>
        public static float GetAxisRaw(string axis) => axis != "Horizontal" ? 0f :
            (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1f : 0f);

        internal static void EndFrame() => down.Clear();

        internal static void Reset()
        {
            held.Clear();
            down.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
