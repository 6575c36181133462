/*
 * Replays a recorded InputFrame array as a physics-driven enemy. Each FixedUpdate advances a
 * replay clock and applies every frame whose timestamp has been reached, setting velocity,
 * jumping, starting rolls, aiming the fire point and firing. By default it mirrors movement and
 * aim, then feeds the animator. Nothing happens until Load supplies frames, and after lifetime
 * seconds it dies through its EnemyKillable.
 */
using UnityEngine;

public class GhostReplayer : MonoBehaviour
{
    [Header("Move")]
    [SerializeField] private float moveSpeed = 8f;
    [SerializeField] private float jumpVelocity = 14f;

    [Header("Gravity")]
    [SerializeField] private float gravityUp = 3f;
    [SerializeField] private float gravityDown = 4.5f;

    [Header("Ground check")]
    [SerializeField] private LayerMask groundMask;
    /// <summary>
    /// Distance below the collider's bottom at which the ground box is centred.
    /// </summary>
    [SerializeField] private float groundProbeExtra = 0.06f; 
    /// <summary>
    /// Makes the probe narrower than the body so a wall beside the ghost does not count as ground.
    /// </summary>
    [SerializeField] private float groundProbeShrink = 0.20f; 

    [Header("Roll")]
    [SerializeField] private bool mirrorHorizontally = true;
    [SerializeField] private float rollSpeed = 14f;
    [SerializeField] private float rollDuration = 0.25f;
    /// <summary>
    /// -1 left, 1 right; drives roll direction, sprite flip and the MoveSigned parameter.
    /// </summary>
    private int facing = -1; 

    [Header("Refs")]
    [SerializeField] private Rigidbody2D rb;
    [SerializeField] private Collider2D bodyCollider;
    [SerializeField] private Shooter shooter;
    [SerializeField] private Transform spriteRoot;
    [SerializeField] private EnemyKillable killable;
    [SerializeField] private Animator animator;

    [Header("Lifetime")]
    [SerializeField] private float lifetime = 15f;

    /// <summary>
    /// idx is the next frame still to apply and t is the replay clock in fixed-step seconds.
    /// </summary>
    private InputFrame[] frames;
    private int idx;
    private float t;
    private float life;

    private bool isRolling;
    private float rollTimer;

    public bool IsRolling => isRolling;
    public float CurrentAimDeg { get; private set; }
    private static readonly int SpeedHash = Animator.StringToHash("Speed");
    private static readonly int MoveSignedHash = Animator.StringToHash("MoveSigned");
    private static readonly int GroundedHash = Animator.StringToHash("Grounded");
    private static readonly int VerticalVelHash = Animator.StringToHash("VerticalVel");
    private static readonly int JumpHash = Animator.StringToHash("Jump");
    private static readonly int RollHash = Animator.StringToHash("Roll");

    /// <summary>
    /// Restarts playback from the first frame with full lifetime.
    /// </summary>
    public void Load(InputFrame[] data)
    {
        frames = data;
        idx = 0; t = 0f; life = lifetime;
    }

    private void Awake()
    {
        if (!rb) rb = GetComponent<Rigidbody2D>();
        if (!bodyCollider) bodyCollider = GetComponent<Collider2D>();
        if (!killable) killable = GetComponent<EnemyKillable>();
        // An aim of 0° has a positive cosine, so the ghost starts facing right with its sprite
        // unflipped.
        UpdateFacingFromAim(0f); 
    }

    private void FixedUpdate()
    {
        if (frames == null || frames.Length == 0) return;

        life -= Time.fixedDeltaTime;
        // Dying deactivates the ghost; the return skips the rest of this step.
        if (life <= 0f) { killable?.Die(); return; }

        // Lighter gravity while rising and heavier while falling, which makes the jump rise slowly
        // and drop quickly.
        rb.gravityScale = rb.velocity.y > 0.01f ? gravityUp : gravityDown;

        t += Time.fixedDeltaTime;

        // Several frames can apply in one step if they fall inside it; the 0.0001 tolerance stops
        // float drift from delaying a frame whose time equals t.
        while (idx < frames.Length && frames[idx].t <= t + 0.0001f)
        {
            var f = frames[idx];

            if (!isRolling)
            {
                // When mirrored, a recorded moveX of 1 gives a velocity of -8 at the default
                // moveSpeed.
                float mx = mirrorHorizontally ? -f.moveX : f.moveX;
                var v = rb.velocity; v.x = mx * moveSpeed; rb.velocity = v;
            }

            if (f.jumpAccepted && !isRolling)
            {
                var v = rb.velocity; v.y = jumpVelocity; rb.velocity = v;
                animator?.ResetTrigger(JumpHash);
                animator?.SetTrigger(JumpHash);
            }
            if (f.rollStarted && !isRolling)
                StartRoll();

            // 180 minus the angle reflects across the vertical axis: 30° (up-right) becomes 150°
            // (up-left).
            float aim = mirrorHorizontally ? (180f - f.aimAngleDeg) : f.aimAngleDeg;
            CurrentAimDeg = aim;

            if (shooter)
            {
                var fire = shooter.FirePoint ? shooter.FirePoint : shooter.transform;
                // The fire point turns on every applied frame, even without a shot, so aim follows
                // the recording.
                fire.rotation = Quaternion.Euler(0f, 0f, aim);
            }

            UpdateFacingFromAim(aim);

            if (f.shotFired && shooter != null && !isRolling)
                shooter.Fire();

            idx++;
        }

        if (isRolling)
        {
            rollTimer -= Time.fixedDeltaTime;
            // Roll speed uses the current facing, which frames applied during the roll can still
            // change.
            rb.velocity = new Vector2(facing * rollSpeed, rb.velocity.y);
            // With rollDuration 0.25 and a fixed step of 0.02, the roll lasts about 13 physics
            // steps.
            if (rollTimer <= 0f) EndRoll();
        }

        if (animator != null)
        {
            bool grounded = IsGrounded();
            animator.SetBool(GroundedHash, grounded);
            animator.SetFloat(VerticalVelHash, rb.velocity.y);

            float absSpeed = Mathf.Abs(rb.velocity.x);
            animator.SetFloat(SpeedHash, absSpeed);

            float moveSigned = 0f;
            if (absSpeed > 0.01f)
                moveSigned = Mathf.Sign(rb.velocity.x) * facing; // 1 вперед, -1 назад
            animator.SetFloat(MoveSignedHash, moveSigned);
        }
    }

    private void StartRoll()
    {
        isRolling = true;
        rollTimer = rollDuration;
        animator?.ResetTrigger(RollHash); 
        animator?.SetTrigger(RollHash);
    }

    private void EndRoll()
    {
        isRolling = false;
    }

    private void UpdateFacingFromAim(float aimDeg)
    {
        bool left = Mathf.Cos(aimDeg * Mathf.Deg2Rad) < 0f;
        facing = left ? -1 : 1;

        if (spriteRoot)
        {
            var s = spriteRoot.localScale;
            // Abs keeps the authored scale size and only sets its sign from facing.
            s.x = Mathf.Abs(s.x) * facing;
            spriteRoot.localScale = s;
        }
    }

    private bool IsGrounded()
    {
        var col = bodyCollider ? bodyCollider : rb.GetComponent<Collider2D>();
        if (!col) return false;

        var b = col.bounds;

        // The box is the collider width minus groundProbeShrink (at least 0.05) by 0.08 tall: a
        // body 1 unit wide gets a 0.8-wide box.
        Vector2 size = new Vector2(Mathf.Max(0.05f, b.size.x - groundProbeShrink), 0.08f);

        Vector2 center = new Vector2(b.center.x, b.min.y - groundProbeExtra);

        return Physics2D.OverlapBox(center, size, 0f, groundMask) != null;
    }

    /// <summary>
    /// Draws the same box that IsGrounded tests, so the probe can be checked in the editor.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        var col = bodyCollider ? bodyCollider : GetComponent<Collider2D>();
        if (!col) return;

        var b = col.bounds;
        Vector2 size = new Vector2(Mathf.Max(0.05f, b.size.x - groundProbeShrink), 0.08f);
        Vector2 center = new Vector2(b.center.x, b.min.y - groundProbeExtra);

        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(center, size);
    }
}
