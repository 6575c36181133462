using UnityEngine;

/// <summary>
/// Live player: reads desktop input, moves, jumps and rolls in physics time, and hands every
/// physics step to the recorder so a ghost can replay it.
/// </summary>
public class PlayerController : MonoBehaviour
{
    [Header("Move")]
    [SerializeField] private float moveSpeed = 8f;
    [SerializeField] private float jumpVelocity = 14f;

    [Header("Gravity")]
    [SerializeField] private float gravityUp = 3f;
    [SerializeField] private float gravityDown = 4.5f;

    [Header("Ground check")]
    [SerializeField] private LayerMask groundMask;
    [SerializeField] private float groundProbeExtra = 0.06f;
    [SerializeField] private float groundProbeShrink = 0.20f;

    [Header("Roll")]
    [SerializeField] private float rollSpeed = 14f;
    [SerializeField] private float rollDuration = 0.25f;
    /// <summary>
    /// Starts facing right, matching the default aim of 0 degrees.
    /// </summary>
    private int facing = 1;

    [Header("Refs")]
    [SerializeField] private Rigidbody2D rb;
    [SerializeField] private Collider2D bodyCollider;
    [SerializeField] private Shooter shooter;
    [SerializeField] private Transform spriteRoot;
    [SerializeField] private Animator animator;
    [SerializeField] private Camera camera;
    [SerializeField] private InputRecorder recorder;

    private IPlayerInput input;

    private bool canMove = true;
    private bool canJump = true;
    private bool canRoll = true;

    /// <summary>
    /// Presses seen in Update, kept until the next FixedUpdate consumes them.
    /// </summary>
    private bool jumpLatched;
    private bool rollLatched;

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

    public void EnableMovement(bool on)
    {
        canMove = on;
        // Stops at once rather than on the next physics step; a roll in progress keeps its speed.
        if (!on && !isRolling && rb)
            rb.velocity = new Vector2(0f, rb.velocity.y);
    }

    public void EnableJump(bool on) { canJump = on; }

    public void EnableRoll(bool on) { canRoll = on; }

    private void Awake()
    {
        if (!rb) rb = GetComponent<Rigidbody2D>();
        if (!bodyCollider) bodyCollider = GetComponent<Collider2D>();
        if (!shooter) shooter = GetComponent<Shooter>();
        if (!camera) camera = Camera.main;

        // Aim is measured from the body, not the fire point, so flipping the sprite cannot move
        // the origin and flip the aim back.
        input = new DesktopInput(camera, transform);
        UpdateAim(0f);
    }

    private void Update()
    {
        // Paused input reads as neutral with aim to the right, so the player is left as it was.
        if (PauseManager.IsPaused) return;

        if (input.JumpDown) jumpLatched = true;
        if (input.RollDown) rollLatched = true;

        // Aiming every frame keeps shots fired in Update pointed at the cursor.
        UpdateAim(AimAngle());
    }

    private void FixedUpdate()
    {
        // Presses are consumed here, so each counts for exactly one physics step.
        bool jumpDown = jumpLatched;
        bool rollDown = rollLatched;
        jumpLatched = false;
        rollLatched = false;

        float moveX = input.MoveX;
        float aim = AimAngle();
        bool grounded = IsGrounded();

        rb.gravityScale = rb.velocity.y > 0.01f ? gravityUp : gravityDown;

        // Same order as GhostReplayer: move, jump, roll, aim, then the roll velocity.
        if (!isRolling)
        {
            var v = rb.velocity; v.x = canMove ? moveX * moveSpeed : 0f; rb.velocity = v;
        }

        // No jump during a roll, since the ghost drops accepted jumps while rolling.
        bool jumpAccepted = jumpDown && canJump && grounded && !isRolling;
        if (jumpAccepted)
        {
            var v = rb.velocity; v.y = jumpVelocity; rb.velocity = v;
            animator?.ResetTrigger(JumpHash);
            animator?.SetTrigger(JumpHash);
        }

        bool rollStarted = rollDown && canRoll && !isRolling;
        if (rollStarted)
            StartRoll();

        UpdateAim(aim);

        if (isRolling)
        {
            rollTimer -= Time.fixedDeltaTime;
            // Roll moves along facing from the aim, not the movement input.
            rb.velocity = new Vector2(facing * rollSpeed, rb.velocity.y);
            if (rollTimer <= 0f) EndRoll();
        }

        if (recorder)
        {
            recorder.Record(new InputFrame
            {
                moveX = moveX,
                jumpDown = jumpDown,
                rollDown = rollDown,
                shootDown = input.ShootHeld,
                aimAngleDeg = aim,
                jumpAccepted = jumpAccepted,
                rollStarted = rollStarted
            });
        }

        if (animator != null)
        {
            // Positions only change in the physics step after this one, so the probe above still holds.
            animator.SetBool(GroundedHash, grounded);
            animator.SetFloat(VerticalVelHash, rb.velocity.y);

            float absSpeed = Mathf.Abs(rb.velocity.x);
            animator.SetFloat(SpeedHash, absSpeed);

            float moveSigned = 0f;
            if (absSpeed > 0.01f)
                moveSigned = Mathf.Sign(rb.velocity.x) * facing;
            animator.SetFloat(MoveSignedHash, moveSigned);
        }
    }

    private float AimAngle()
    {
        Vector2 d = input.AimDir;
        return Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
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

    /// <summary>
    /// Turns the fire point to the aim and faces left when the aim points left.
    /// </summary>
    private void UpdateAim(float aimDeg)
    {
        CurrentAimDeg = aimDeg;

        // The shooter may have been destroyed by the ending sequence.
        if (shooter)
        {
            var fire = shooter.FirePoint ? shooter.FirePoint : shooter.transform;
            fire.rotation = Quaternion.Euler(0f, 0f, aimDeg);
        }

        bool left = Mathf.Cos(aimDeg * Mathf.Deg2Rad) < 0f;
        facing = left ? -1 : 1;

        if (spriteRoot)
        {
            var s = spriteRoot.localScale;
            s.x = Mathf.Abs(s.x) * facing;
            spriteRoot.localScale = s;
        }
    }

    private bool IsGrounded()
    {
        var col = bodyCollider ? bodyCollider : rb.GetComponent<Collider2D>();
        if (!col) return false;

        var b = col.bounds;

        // Same probe as GhostReplayer, so the live run and its ghost agree on the ground.
        Vector2 size = new Vector2(Mathf.Max(0.05f, b.size.x - groundProbeShrink), 0.08f);
        Vector2 center = new Vector2(b.center.x, b.min.y - groundProbeExtra);

        return Physics2D.OverlapBox(center, size, 0f, groundMask) != null;
    }
}
