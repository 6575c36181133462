/*
 * Moves a projectile along its local right axis each frame. It sweeps a small circle from the
 * current position to the next one, so a fast bullet cannot skip past thin colliders. The first
 * collider found on hitMask ends the bullet, and an IKillable in that collider's parents dies
 * unless the collider carries ownerTag. Init must run before each use: it sets the speed and mask,
 * restores full life, stores the despawn callback and wipes the old trail.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(TrailRenderer))]
public class Bullet : MonoBehaviour
{
    [Header("Runtime")]
    [SerializeField] private float speed = 28f;
    [SerializeField] private float maxLife = 15f;
    [SerializeField] private string ownerTag = "Player";
    [SerializeField] private LayerMask hitMask;

    [Header("Collision")]
    [Tooltip("Радиус для хита (тонкая капля вдоль траектории)")]
    [SerializeField] private float sweepRadius = 0.04f;
    
    /// <summary>
    /// Called after deactivation; the caller decides whether to re-pool or destroy the bullet.
    /// </summary>
    private Action returnToPool;
    private float lifeTimer;
    private Vector3 prevPos;
    private TrailRenderer tr;

    public void Init(float speed, LayerMask hitMask, string ownerTag, Action returnToPool)
    {
        this.speed = speed;
        this.hitMask = hitMask;
        this.ownerTag = ownerTag;
        this.returnToPool = returnToPool;

        // Restores the full maxLife so a reused bullet does not inherit the time left from its
        // last flight.
        lifeTimer = maxLife;
        prevPos = transform.position;

        if (!tr) tr = GetComponent<TrailRenderer>();
        // Wiping the trail stops a streak being drawn from the bullet's previous position to its
        // new spawn point.
        tr.Clear();
    }

    private void Awake() => tr = GetComponent<TrailRenderer>();

    private void Update()
    {
        float dt = Time.deltaTime;

        // Decrements and tests in one step; with maxLife 15 the bullet despawns after 15 seconds
        // of scaled time.
        if ((lifeTimer -= dt) <= 0f) { Despawn(); return; }

        Vector3 next = transform.position + transform.right * speed * dt;
        Vector3 delta = next - transform.position;
        float dist = delta.magnitude;

        if (dist > 0f)
        {
            // Any collider on hitMask stops the bullet, whether or not it is killable.
            var hit = Physics2D.CircleCast(transform.position, sweepRadius, delta.normalized, dist, hitMask);
            if (hit.collider)
            {
                var dmg = hit.collider.GetComponentInParent<IKillable>();
                // An own-tagged collider is spared but still consumes the bullet.
                if (dmg != null && !IsSameOwner(hit.collider))
                    dmg.Die();

                Despawn(); 
                return;   
            }
        }

        transform.position = next;
        prevPos = transform.position;
    }

    /// <summary>
    /// An empty ownerTag means no collider counts as the owner.
    /// </summary>
    private bool IsSameOwner(Collider2D col) =>
        !string.IsNullOrEmpty(ownerTag) && col.CompareTag(ownerTag);

    private void OnDisable()
    {
        if (tr) tr.Clear();
    }

    private void Despawn()
    {
        // The object is deactivated before the callback runs, so a callback that destroys or
        // re-pools it finds it already inactive.
        gameObject.SetActive(false);
        returnToPool?.Invoke();
    }
}
