/*
 * Makes a Light flicker at random intervals. A coroutine started on enable waits a random time,
 * then dims and restores the light flickerCount times before waiting again. The original intensity
 * is read once in Awake, and the light returns to it after each dip.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Light))]
public class SpotlightFlicker : MonoBehaviour
{
    [Header("Flicker Settings")]
    [SerializeField] private float minTimeBetweenFlickers = 3f;
    [SerializeField] private float maxTimeBetweenFlickers = 8f;
    [SerializeField] private float flickerDuration = 0.15f;
    [SerializeField] private int flickerCount = 2;
    [SerializeField] private float intensityDrop = 0.2f;

    private Light spotLight;
    private float originalIntensity;

    private void Awake()
    {
        spotLight = GetComponent<Light>();
        originalIntensity = spotLight.intensity;
    }

    private void OnEnable()
    {
        StartCoroutine(FlickerLoop());
    }

    private IEnumerator FlickerLoop()
    {
        while (true)
        {
            // With the defaults this waits between 3 and 8 seconds.
            float wait = Random.Range(minTimeBetweenFlickers, maxTimeBetweenFlickers);
            yield return new WaitForSeconds(wait);

            // Each pass dims the light by multiplying it, so an intensity of 10 with a drop of 0.2
            // gives 2. Each half of a pass lasts flickerDuration, so the defaults take about 0.6
            // seconds.
            for (int i = 0; i < flickerCount; i++)
            {
                // Lower intensity
                spotLight.intensity = originalIntensity * intensityDrop;
                yield return new WaitForSeconds(flickerDuration);

                // Restore
                spotLight.intensity = originalIntensity;
                yield return new WaitForSeconds(flickerDuration);
            }
        }
    }
}
