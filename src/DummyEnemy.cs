/*
 * A killable target that reveals its arrow hint, then deactivates itself.
 */
using UnityEngine;

public class DummyEnemy : MonoBehaviour, IKillable
{
    [SerializeField] private ArrowHint arrow; 

    public void Die()
    {
        arrow?.Show(); 
        gameObject.SetActive(false);
    }
}
