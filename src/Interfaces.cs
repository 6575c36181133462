/*
 * Contracts for timed invulnerability, dying, and reading player movement, button and aim input.
 */
using UnityEngine;

public interface IInvulnerabilityService
{
    void SetInvulnerable(GameObject go, float seconds);
}

public interface IKillable
{
    void Die();
}

public interface IPlayerInput
{
    float MoveX { get; }
    bool JumpDown { get; }
    bool RollDown { get; }
    bool ShootHeld { get; }
    
    Vector2 AimDir { get; }
}
