/*
 * Gives a UI element hover, exit and click feedback. Pointer enter scales it up and plays a hover
 * sound, exit scales it back, and click presses it down and back with a click sound. All scales
 * are multiples of the scale captured in Awake, and each sound plays at a random pitch from its
 * range. When no AudioSource is assigned, Awake adds a 2D one.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class MenuButtonAnimation : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("Scale")]
    public float hoverScale = 1.1f;
    public float clickScale = 0.9f;
    public float duration = 0.2f;

    [Header("Audio")]
    [SerializeField] private AudioSource audioSource;       // можно назначить в инспекторе; иначе создастся
    [SerializeField] private AudioClip sfxHover;
    [SerializeField] private AudioClip sfxClick;
    [SerializeField, Range(0f, 1f)] private float hoverVol = 0.6f;
    [SerializeField, Range(0f, 1f)] private float clickVol = 0.9f;
    [SerializeField] private Vector2 hoverPitch = new(0.98f, 1.02f);
    [SerializeField] private Vector2 clickPitch = new(0.95f, 1.05f);
    [SerializeField] private float hoverCooldown = 0.08f;   // защита от спама

    private Vector3 originalScale;
    private Tween currentTween;
    /// <summary>
    /// Set far in the past so the first hover always plays its sound.
    /// </summary>
    private float lastHoverTime = -999f;

    private void Awake()
    {
        // Captured once, so every animation returns to this scale.
        originalScale = transform.localScale;

        if (!audioSource)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f; // 2D
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        AnimateScale(hoverScale);

        // Unscaled time keeps the cooldown working while timeScale is 0. With a 0.08 s cooldown,
        // re-entering after 0.05 s rescales the button but plays no sound.
        if (Time.unscaledTime - lastHoverTime >= hoverCooldown)
        {
            PlayOneShot(sfxHover, hoverVol, hoverPitch);
            lastHoverTime = Time.unscaledTime;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // A multiplier of 1 returns the button to originalScale.
        AnimateScale(1);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Stops any running hover or exit tween. The press tweens below are not stored in
        // currentTween, so a later AnimateScale does not kill them.
        currentTween?.Kill();
        // Half the duration down to clickScale and half back, e.g. 0.1 s each for a 0.2 s
        // duration. It returns to originalScale, not the hover size, even while the pointer is
        // still over the button.
        transform.DOScale(originalScale * clickScale, duration * 0.5f)
            .SetEase(Ease.OutQuad)
            .OnComplete(() => transform.DOScale(originalScale, duration * 0.5f).SetEase(Ease.OutQuad));

        PlayOneShot(sfxClick, clickVol, clickPitch);
    }

    private void AnimateScale(float targetMultiplier)
    {
        // Killing the previous tween first keeps two scale tweens from fighting over the
        // transform.
        currentTween?.Kill();
        currentTween = transform.DOScale(originalScale * targetMultiplier, duration)
                                .SetEase(Ease.OutQuad);
    }

    private void PlayOneShot(AudioClip clip, float vol, Vector2 pitchRange)
    {
        if (!clip || !audioSource) return;
        // выставим питч как one-shot без блокировки AudioSource
        // The pitch is left set: the source's pitch also bends its one-shots while they play, so
        // putting it back at once would undo the variation.
        audioSource.pitch = Random.Range(pitchRange.x, pitchRange.y);
        audioSource.PlayOneShot(clip, vol);
    }
}
