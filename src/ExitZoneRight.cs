/*
 * Passes the player's entry into this trigger to GameFlow, which decides whether the stage
 * advances.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class ExitZoneRight : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!GameFlow.Instance) return;

        if (other.CompareTag("Player"))
        {
            GameFlow.Instance.HandleExitRight(other.transform);
        }
    }
}
