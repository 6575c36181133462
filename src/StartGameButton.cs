/*
 * On the first click, plays a lights-out sequence: it hides the menu canvas, turns off the lamp
 * and the flicker behaviour, sets the global 2D light to black and plays a power-down sound. After
 * a DOTween delay it then loads either the tutorial scene or the game scene. The choice depends on
 * whether PlayerPrefs records the tutorial as completed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

public class StartGameButton : MonoBehaviour, IPointerClickHandler
{
    private const string TutorialCompletedKey = "TutorialCompleted";

    [Header("UI")]
    [SerializeField] private Canvas mainMenuCanvas;

    [Header("Lighting")]
    [SerializeField] private GameObject lampObject;
    [SerializeField] private Light2D globalLight;
    [SerializeField] private MonoBehaviour globalLightFlickerScript;

    [Header("Audio")]
    [SerializeField] private AudioSource sfxSource;
    [SerializeField] private AudioClip powerDownClip;
    [SerializeField, Range(0f, 1f)] private float powerDownVol = 1f;

    [Header("Scene Load")]
    [SerializeField] private string tutorialSceneName = "Tutorial";
    [SerializeField] private string gameSceneName = "Game";
    [SerializeField] private float loadDelay = 1.5f;

    private bool started;

    public void OnPointerClick(PointerEventData eventData)
    {
        // The started flag ignores later clicks, so the sequence and the scene load run only once
        // per instance.
        if (started) return;
        started = true;

        // 1) Skovej hlavní menu
        if (mainMenuCanvas) mainMenuCanvas.enabled = false;

        // 2) Zhasni lampu
        if (lampObject) lampObject.SetActive(false);

        // 3) Zhasni světla
        if (globalLightFlickerScript) globalLightFlickerScript.enabled = false;
        if (globalLight) globalLight.color = Color.black;

        // 4) Power-down zvuk
        if (sfxSource && powerDownClip)
            sfxSource.PlayOneShot(powerDownClip, powerDownVol);

        // 5) Přejdi do správné scény
        string targetScene = GetTargetSceneName();

        // targetScene is chosen before the delay, and an empty name skips loading.
        DOVirtual.DelayedCall(loadDelay, () =>
        {
            if (!string.IsNullOrEmpty(targetScene))
                SceneManager.LoadScene(targetScene);
        });
    }

    private string GetTargetSceneName()
    {
        // Only a stored 1 selects the game scene; a missing key means the tutorial.
        bool done = PlayerPrefs.GetInt(TutorialCompletedKey, 0) == 1;
        return done ? gameSceneName : tutorialSceneName;
    }
}
