/*
 * Counts itself as a living enemy in GameFlow while enabled; Die deactivates it, which unregisters
 * it.
 */
using UnityEngine;

public class EnemyKillable : MonoBehaviour, IKillable
{
    private void OnEnable()  { GameFlow.Instance?.RegisterEnemy();   }
    private void OnDisable() { GameFlow.Instance?.UnregisterEnemy(); }

    public void Die()
    {
        gameObject.SetActive(false);
    }
}
