/*
 * Drives a 2D global light's intensity every frame from a smooth noise wobble around a fixed
 * baseline, and at random intervals overlays a short dip shaped by an animation curve, with a
 * spark sound. Awake checks the light, seeds the noise, starts the looping hum and schedules the
 * first dip. Update recomputes the baseline each frame and, while a dip runs, multiplies it down.
 * When a dip ends, ScheduleNextHard sets the next start time. hardTimer is -1 between dips and
 * counts up from 0 during one.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

[DisallowMultipleComponent]
public class GlobalLightFlicker : MonoBehaviour
{
    [Header("Global Light 2D")]
    [SerializeField] private Light2D globalLight;

    [Header("Baseline")]
    [Tooltip("Базовая интенсивность в нормальном состоянии")]
    [SerializeField, Range(0f, 2f)] private float baseIntensity = 0.35f;
    [Tooltip("Базовый цвет света")]
    [SerializeField] private Color baseColor = Color.white;

    [Header("Soft Flicker (лёгкое дрожание)")]
    [SerializeField, Range(0f, 0.3f)] private float jitterAmplitude = 0.05f;
    [SerializeField, Range(0.1f, 10f)] private float jitterSpeed = 2f;

    [Header("Hard Flicker (редкое замыкание)")]
    [Tooltip("Средний интервал между резкими миганиями, сек.")]
    [SerializeField] private Vector2 hardFlickerInterval = new Vector2(5f, 12f);
    [Tooltip("Кривая мигания: 1=ярко, 0=выкл.")]
    [SerializeField] private AnimationCurve hardFlickerCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    [Tooltip("Длительность одного замыкания")]
    [SerializeField] private float hardFlickerDuration = 0.22f;
    [Tooltip("Глубина провала яркости при замыкании")]
    [SerializeField, Range(0f, 1f)] private float hardFlickerDepth = 0.85f;

    [Header("Audio")]
    [Tooltip("Звук постоянного гула лампы")]
    [SerializeField] private AudioSource humSource;
    [Tooltip("Звук искры/замыкания")]
    [SerializeField] private AudioSource sfxSource;
    [SerializeField, Range(0f, 1f)] private float sparkVolume = 0.9f;
    [SerializeField] private AudioClip sparkClip;

    private float initialIntensity;
    /// <summary>
    /// Negative means no dip is in progress. Update sets it to 0 to start one and back to -1 when
    /// it finishes, which keeps dips from overlapping.
    /// </summary>
    private float hardTimer = -1f;
    /// <summary>
    /// Fixed x coordinate into the Perlin noise, random per instance, so several flickering lights
    /// do not move in step.
    /// </summary>
    private float seed;
    private float nextHardAt;

    void Awake()
    {
        if (!globalLight)
        {
            Debug.LogWarning("GlobalLightFlicker: не назначен Light2D");
            // Disabling the component stops Update, so nothing below runs without a light.
            enabled = false;
            return;
        }

        initialIntensity = globalLight.intensity;
        seed = Random.value * 1000f;

        if (humSource)
        {
            humSource.loop = true;
            if (!humSource.isPlaying) humSource.Play();
        }

        ScheduleNextHard();
    }

    void Update()
    {
        if (!globalLight) return;

        // Soft флуктуации
        float t = Time.time;
        // Noise is mapped from about 0..1 to about -1..1 and then scaled, so with amplitude 0.05
        // and baseline 0.35 the intensity wanders roughly between 0.30 and 0.40.
        float jitter = (Mathf.PerlinNoise(seed, t * jitterSpeed) - 0.5f) * 2f * jitterAmplitude;
        float baseIntensityNow = Mathf.Max(0f, baseIntensity + jitter);

        // Цвет можно оставить базовым (чтобы не «прыгал»)
        globalLight.color = baseColor;
        globalLight.intensity = baseIntensityNow;

        // Hard flicker
        if (Time.time >= nextHardAt && hardTimer < 0f)
        {
            // The hardTimer check above stops a new dip from starting, and the spark from
            // replaying, while one is still running.
            hardTimer = 0f; // старт замыкания
            if (sfxSource && sparkClip)
            {
                // A small random pitch shift of up to 5% either way keeps repeated sparks from
                // sounding identical.
                sfxSource.pitch = Random.Range(0.95f, 1.05f);
                sfxSource.PlayOneShot(sparkClip, sparkVolume);
            }
        }

        if (hardTimer >= 0f)
        {
            hardTimer += Time.deltaTime;
            // Progress through the dip, from 0 to 1. The 0.001 floor avoids dividing by zero, so a
            // zero duration finishes in a single frame.
            float k = Mathf.Clamp01(hardTimer / Mathf.Max(0.001f, hardFlickerDuration));
            float factor = Mathf.Clamp01(hardFlickerCurve.Evaluate(k));
            // смешиваем yесли k в начале — ближе к провалу, потом возвращаемся к базе
            float targetMul = Mathf.Lerp(1f - hardFlickerDepth, 1f, factor);
            // Multiplies the baseline computed this frame, so the soft jitter continues through
            // the dip.
            globalLight.intensity = baseIntensityNow * targetMul;

            if (hardTimer >= hardFlickerDuration)
            {
                hardTimer = -1f;           // закончились всполохи
                ScheduleNextHard();        // запланируем следующий
            }
        }
    }

    private void ScheduleNextHard()
    {
        // The next dip time is drawn uniformly between hardFlickerInterval.x and .y seconds from
        // now, for example 5 to 12 s.
        nextHardAt = Time.time + Random.Range(hardFlickerInterval.x, hardFlickerInterval.y);
    }
}
