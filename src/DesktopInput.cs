/*
 * Maps keyboard and mouse to IPlayerInput: A/D-style horizontal axis, Space to jump, Left Shift to
 * roll, left mouse to shoot. Every value is neutral while PauseManager reports a pause.
 */
using UnityEngine;

public class DesktopInput : IPlayerInput
{
    private Camera cam;
    private Transform aimFrom;

    public DesktopInput(Camera cam, Transform aimFrom)
    { this.cam = cam; this.aimFrom = aimFrom; }

    public float MoveX => PauseManager.IsPaused ? 0f : Input.GetAxisRaw("Horizontal");
    public bool JumpDown => !PauseManager.IsPaused && Input.GetKeyDown(KeyCode.Space);
    public bool RollDown => !PauseManager.IsPaused && Input.GetKeyDown(KeyCode.LeftShift);
    public bool ShootHeld => !PauseManager.IsPaused && Input.GetMouseButton(0);
    public Vector2 AimDir
    {
        get {
            if (PauseManager.IsPaused) return Vector2.right;
            // The mouse position is projected into the world and taken relative to aimFrom; a
            // near-zero offset falls back to right instead of giving a zero vector.
            Vector2 d = cam.ScreenToWorldPoint(Input.mousePosition) - aimFrom.position;
            return d.sqrMagnitude < 1e-6f ? Vector2.right : d.normalized;
        }
    }
}
