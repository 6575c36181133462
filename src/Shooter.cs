/*
 * Fires pooled bullets from a fire point, either on mouse input or when another script calls Fire
 * or FireDirection. Awake finds a camera and an audio source, prefills the bullet pool and
 * subscribes Tick to the per-frame update stream. Tick counts the cooldown down and stops while
 * the game is paused, the player is rolling or input is off. Otherwise it fires on a held or
 * freshly pressed left mouse button. Each shot sets up the bullet with a callback that returns it
 * to the pool, plays a pitch-varied sound and notifies the recorder.
 */
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class Shooter : MonoBehaviour
{
    [Header("Refs")]
    [SerializeField] private Transform firePoint;
    [SerializeField] private Bullet bulletPrefab;
    [SerializeField] private Camera cam;
    [SerializeField] private PlayerController player;
    [SerializeField] private InputRecorder recorder;
    [SerializeField] private LayerMask bulletHitMask;
    [SerializeField] private int poolCapacity = 64;

    [Header("Fire")]
    [SerializeField] private bool useInput = true;
    public bool fireOnHold = true;
    [SerializeField] private float fireRate = 8f;
    [SerializeField] private float bulletSpeed = 28f;
    [SerializeField] private string ownerTag = "Player";

    [Header("SFX")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip shotClip;
    [Range(0f, 1f)][SerializeField] private float shotVolume = 0.9f;
    [SerializeField] private Vector2 shotPitchRange = new Vector2(0.97f, 1.03f);
    
    public bool canFire = true;
    
    private float fireCooldown;
    private SimplePool<Bullet> pool;
    
    public Transform FirePoint => firePoint;
    
    private void Awake()
    {
        if (!cam) cam = Camera.main;

        if (!audioSource)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.spatialBlend = 0f;
            audioSource.playOnAwake = false;
        }
        
        // Prefilled bullets start inactive so they stay hidden until a shot activates them; the
        // same factory builds extras when the pool runs dry.
        pool = new SimplePool<Bullet>(poolCapacity, () =>
        {
            var b = Instantiate(bulletPrefab);
            b.gameObject.SetActive(false);
            return b;
        });

        this.UpdateAsObservable()
            .Subscribe(_ => Tick(Time.deltaTime))
            .AddTo(this);
    }
    
    private void Tick(float dt)
    {
        if (PauseManager.IsPaused) return;
        
        // The cooldown keeps counting while the player rolls or input is off, so a roll does not
        // delay the next shot.
        if (fireCooldown > 0f) fireCooldown -= dt;

        if (player != null && player.IsRolling) return;

        if (!useInput) return;

        var firing = fireOnHold ? Input.GetMouseButton(0) : Input.GetMouseButtonDown(0);
        if (firing && fireCooldown <= 0f && player)
        {
            Fire();
            // With fireRate 8 there are 0.125 seconds between shots; the Max turns a zero or
            // negative rate into a very long cooldown instead of a division by zero.
            fireCooldown = 1f / Mathf.Max(0.0001f, fireRate);
        }
    }

    public void Fire()
    {
        if (!canFire) return;
        if (!firePoint || !bulletPrefab) return;

        var b = pool.Get();
        b.transform.SetPositionAndRotation(firePoint.position, firePoint.rotation);
        b.gameObject.SetActive(true);

        b.Init(bulletSpeed, bulletHitMask, ownerTag, () => pool.Release(b));
        
        if (shotClip && audioSource)
        {
            // Pitch is set for each shot and left set: the source's pitch also bends its one-shots
            // while they play, so putting it back at once would undo the variation.
            audioSource.pitch = Random.Range(shotPitchRange.x, shotPitchRange.y);
            audioSource.PlayOneShot(shotClip, shotVolume);
        }
        
        recorder?.NotifyShotFired();
    }
    
    /// <summary>
    /// Unlike Fire, this ignores canFire and aims along dir instead of using the fire point's
    /// rotation.
    /// </summary>
    public void FireDirection(Vector2 dir)
    {
        if (!firePoint || !bulletPrefab) return;

        // Turns the world right axis onto dir, so (0,1) gives a 90 degree turn.
        var rot = Quaternion.FromToRotation(Vector3.right, new Vector3(dir.x, dir.y, 0f));

        var b = pool.Get();
        b.transform.SetPositionAndRotation(firePoint.position, rot);
        b.gameObject.SetActive(true);

        b.Init(bulletSpeed, bulletHitMask, ownerTag, () => pool.Release(b));

        if (shotClip && audioSource)
        {
            audioSource.pitch = Random.Range(shotPitchRange.x, shotPitchRange.y);
            audioSource.PlayOneShot(shotClip, shotVolume);
        }
        
        recorder?.NotifyShotFired();
    }
}
