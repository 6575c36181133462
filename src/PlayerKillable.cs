/*
 * Runs a one-time player death. It bumps a death counter stored in PlayerPrefs, plays a detached
 * sound and an optional effect, and asks GameFlow to reload the first level. It then destroys the
 * player object, and the dead flag makes later Die calls do nothing.
 */
using UnityEngine;

public class PlayerKillable : MonoBehaviour, IKillable
{
    [Header("VFX")]
    [SerializeField] private GameObject deathVfxPrefab;
    [SerializeField] private float deathVfxLifetime = 2f;

    [Header("Physics")]
    [SerializeField] private Rigidbody2D rb;

    [Header("SFX")]
    [SerializeField] private AudioClip deathSfx;
    [Range(0f, 1f)][SerializeField] private float deathSfxVolume = 1f;
    [SerializeField] private bool playSfxAs2D = true;

    [SerializeField] private string cycleKey = "PlayerCycleCount";
    
    private bool dead;
    
    public void Die()
    {
        // Repeat calls after the first death return here, so the counter rises once per life.
        if (dead) return;
        
        StartDeathSequence();
    }
    
    private void StartDeathSequence()
    {
        dead = true;

        int cycleCount = PlayerPrefs.GetInt(cycleKey, 0);
        // A stored 2 becomes 3, and a missing key reads as 0 and is saved as 1.
        PlayerPrefs.SetInt(cycleKey, cycleCount + 1);
        
        PlayerPrefs.Save();

        PlayDeathSound();
        
        if (deathVfxPrefab)
        {
            var fx = Instantiate(deathVfxPrefab, transform.position, Quaternion.identity);
            if (deathVfxLifetime > 0f) Destroy(fx, deathVfxLifetime);
        }

        GameFlow.Instance?.ReloadLevel1();
        
        Destroy(gameObject);
    }
    
    private void PlayDeathSound()
    {
        if (!deathSfx) return;

        // The sound gets its own object so it keeps playing after the player is destroyed; that
        // object removes itself after the clip's length.
        var go = new GameObject("DeathSFX_AudioSource");
        go.transform.position = transform.position;

        var src = go.AddComponent<AudioSource>();
        src.clip = deathSfx;
        src.volume = deathSfxVolume;
        src.spatialBlend = playSfxAs2D ? 0f : 1f;
        src.playOnAwake = false;
        src.loop = false;
        src.Play();

        Destroy(go, deathSfx.length);
    }

    private void OnDisable()
    {
        // Destroying the dead player disables it, which puts the time scale back to normal.
        if (dead) Time.timeScale = 1f;
    }
}
