/*
 * Fires one bullet at the player each time the object is enabled. The shot comes either fireDelay
 * seconds after enabling or, in trigger mode, fireDelay seconds after the player first enters its
 * trigger. Each bullet is created with Instantiate, is owned by the "Enemy" tag and destroys
 * itself on despawn.
 */
using UnityEngine;

public class DummyOneShotShooter : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private Transform firePoint;     
    [SerializeField] private Bullet bulletPrefab;     
    [SerializeField] private Transform player;        

    [Header("Fire Setup")]
    [SerializeField] private float fireDelay = 0.6f;   
    [SerializeField] private float bulletSpeed = 20f;  
    [SerializeField] private bool fireWhenPlayerEnters = false;
    [SerializeField] private LayerMask hitMaskForPlayer; 
    
    private bool fired;
    /// <summary>
    /// True only in trigger mode, between enabling and the player's first entry.
    /// </summary>
    private bool armed;

    private void OnEnable()
    {
        // Resetting fired lets a re-enabled object fire again.
        fired = false;
        if (!fireWhenPlayerEnters)
            Invoke(nameof(ArmAndFire), fireDelay);
        else
            armed = true;
    }

    private void ArmAndFire()
    {
        // Skips the shot if the object was deactivated during the delay.
        if (fired || !gameObject.activeInHierarchy) return;
        FireOnce();
    }

    private void FireOnce()
    {
        if (fired) return;
        // fired is set before the reference check, so missing references still use up the single
        // shot.
        fired = true;

        if (!firePoint || !player || !bulletPrefab) return;

        Vector3 dir = (player.position - firePoint.position);
        if (dir.sqrMagnitude < 0.0001f) dir = Vector3.right;

        // Turns the bullet so its right axis, which Bullet moves along, points at the player.
        var rot = Quaternion.FromToRotation(Vector3.right, dir.normalized);

        var b = Instantiate(bulletPrefab, firePoint.position, rot);
        b.Init(
            bulletSpeed,
            hitMaskForPlayer,            
            "Enemy",                  
            () => Destroy(b.gameObject)  
        );
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!armed) return;
        if (other.CompareTag("Player"))
        {
            armed = false; 
            Invoke(nameof(ArmAndFire), fireDelay);
        }
    }
}
