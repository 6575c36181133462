/*
 * An IPlayerInput whose values come from SetRaw calls with stored data rather than devices;
 * ClearEdges drops the one-frame jump and roll presses.
 */
using UnityEngine;

public class GhostInput : IPlayerInput
{
    public float MoveX { get; private set; }
    public bool JumpDown { get; private set; }
    public bool RollDown { get; private set; }
    public bool ShootHeld { get; private set; }
    public Vector2 AimDir { get; private set; } = Vector2.right;

    public void SetRaw(float moveX, bool jumpDown, bool rollDown, bool shootHeld, float aimAngleDeg)
    {
        // Clamped to the same -1..1 range as a raw input axis.
        MoveX = Mathf.Clamp(moveX, -1f, 1f);
        JumpDown = jumpDown;
        RollDown = rollDown;
        ShootHeld = shootHeld;

        float a = aimAngleDeg * Mathf.Deg2Rad;
        // Turns the angle into a unit direction: 0° gives (1, 0) and 90° gives (0, 1).
        AimDir = new Vector2(Mathf.Cos(a), Mathf.Sin(a));

        if (AimDir.sqrMagnitude < 1e-6f) AimDir = Vector2.right;
    }

    public void ClearEdges() { JumpDown = false; RollDown = false; }
}
