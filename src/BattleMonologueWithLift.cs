/*
 * On stage 0 only, this picks one random intro line, types it out letter by letter, holds it and
 * fades it away. A separate timer coroutine runs alongside for totalRunSeconds and then plays the
 * ending. The ending disables the listed scripts, removes the player's Shooter and locks movement,
 * roll and jump. It then opens the lift and types the closing lines one by one, with the cycle
 * count read from PlayerPrefs built into one of them, and finally loads the menu scene. Both
 * coroutines write to the same text field, using TypeLine and FadeOutAndClear.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class BattleMonologueWithLift : MonoBehaviour
{
    /// <summary>
    /// One of these lines is chosen at random each time Start runs the intro.
    /// </summary>
    [Header("Lines (интро — только один раз в начале игры)")]
    [TextArea]
    [SerializeField]
    private string[] lines = new string[] {
        "Стоп… мы же одинаковые.",
        "Не дергайся. Я не враг.",
        "Дай подумать… если я выстрелю, станет ли легче?",
        "Черт. Кажется, это цикл. Нельзя повторять ошибку.",
        "Опусти оружие. Вдох… выдох…",
        "Секунду. Наблюдай, не стреляй.",
        "Это я… только раньше? Господи.",
        "Не провоцируй. Подождем.",
        "Я слышу реактор. Главное — не сорваться.",
        "Сдержись. Всё станет яснее.",
        "Отставить огонь. Просто стой.",
        "Это проверка? Тогда не пройду по-старому.",
        "Руки не опускай, но и не нажимай.",
        "Доживи до минуты. Потом — решение.",
        "Тишина — тоже действие."
    };

    [Header("Timing")]
    [SerializeField, Min(0f)] private float totalRunSeconds = 60f;
    /// <summary>
    /// How long each fully typed line stays on screen before it fades or is replaced.
    /// </summary>
    [SerializeField, Min(0f)] private float visibleSeconds = 2.2f;
    [SerializeField, Min(0f)] private float fadeOutSeconds = 0.35f;
    /// <summary>
    /// Min(1) keeps the typing duration finite: a 38-character line at 38 characters per second
    /// takes 1 second.
    /// </summary>
    [SerializeField, Min(1f)] private float charsPerSecond = 38f;

    [Header("UI")]
    [SerializeField] private TextMeshProUGUI text;

    [SerializeField] private Animator liftAnimator;
    [SerializeField] private AudioSource liftAudioSource;

    /// <summary>
    /// Each non-null entry is switched off when the ending starts; null entries are skipped.
    /// </summary>
    [SerializeField] private MonoBehaviour[] ScriptsTODisable;

    [Header("Prefs & Scenes")]
    [SerializeField] private string cycleKey = "PlayerCycleCount";
    [SerializeField] private string mainMenuSceneName = "Menu";

    /// <summary>
    /// Time.time deadline checked by SceneTimerWatcher.
    /// </summary>
    private float sceneEndTime;
    /// <summary>
    /// Guard so the ending sequence starts at most once.
    /// </summary>
    private bool finalStarted;
    private bool playedIntroOnce;
    private PlayerController playerController;
    private GameFlow gameFlow;
    /// <summary>
    /// Built in Start rather than as a field initializer because it embeds the cycle count read at
    /// runtime.
    /// </summary>
    private string[] finalLinesRuntime;

    private void Start()
    {
        playerController = FindObjectOfType<PlayerController>();
        gameFlow = GameFlow.Instance;

        // Past stage 0, neither the intro nor the timer is started, so this component stays idle
        // for the rest of the scene.
        if (gameFlow != null && gameFlow.StageIndex > 0)
            return;

        // Falls back to 0 when the key has never been saved, so the closing line then reports 0
        // cycles.
        int cycles = PlayerPrefs.GetInt(cycleKey, 0);
        finalLinesRuntime = new string[]
        {
            "Тишина… Она давит сильнее любого удара.",
            "Всё, что было, сливается в один бесконечный круг.",
            "Ты бежал, сражался, падал и вставал — снова и снова.",
            $"Потребовалось {cycles} циклов, чтобы ты увидел правду: сражения с самим собой никогда не будут выиграны.",
            "Оружие тяжелеет, и ты понимаешь, что враг исчезает не от удара… а от прощения."
        };

        // Time.time is scaled time, so a timeScale of 0 also holds this countdown.
        sceneEndTime = Time.time + totalRunSeconds;

        if (!playedIntroOnce)
            StartCoroutine(PlayIntroOnce());

        StartCoroutine(SceneTimerWatcher());
    }

    /// <summary>
    /// Leaves the shared text empty and fully transparent so no half-typed line stays visible while
    /// this component is off.
    /// </summary>
    private void OnDisable()
    {
        if (text)
        {
            text.text = string.Empty;
            text.alpha = 0f;
        }
    }

    /// <summary>
    /// Types one line, holds it for visibleSeconds, then fades and clears it; with no text or no
    /// lines it does nothing.
    /// </summary>
    private IEnumerator PlayIntroOnce()
    {
        playedIntroOnce = true;
        if (!text || lines == null || lines.Length == 0) yield break;

        // The upper bound is exclusive for ints, so idx always falls in 0..Length-1.
        int idx = Random.Range(0, lines.Length);
        string s = lines[idx];

        yield return TypeLine(s);
        yield return new WaitForSeconds(visibleSeconds);
        yield return FadeOutAndClear();
    }

    /// <summary>
    /// Polls once per frame until the deadline, then checks the stage again, because GameFlow may
    /// have moved past stage 0 during the wait.
    /// </summary>
    private IEnumerator SceneTimerWatcher()
    {
        while (Time.time < sceneEndTime) yield return null;

        if (!finalStarted && (gameFlow == null || gameFlow.StageIndex == 0))
        {
            finalStarted = true;
            // Yielding the started coroutine keeps this watcher alive until the ending has
            // finished.
            yield return StartCoroutine(RunFinalSequence());
        }
    }

    /// <summary>
    /// Order: freeze gameplay, open the lift, type the closing lines, wait 2 seconds, then load the
    /// menu scene.
    /// </summary>
    private IEnumerator RunFinalSequence()
    {
        for (int i = 0; i < ScriptsTODisable.Length; i++)
            if (ScriptsTODisable[i]) ScriptsTODisable[i].enabled = false;

        if (playerController)
        {
            // The Shooter is destroyed rather than disabled, so nothing can re-enable it before
            // the scene changes.
            var shooter = playerController.GetComponent<Shooter>();
            if (shooter) Destroy(shooter);

            playerController.EnableMovement(false);
            playerController.EnableRoll(false);
            playerController.EnableJump(false);
        }

        // Fires the animator trigger named "Open" on the lift.
        if (liftAnimator) liftAnimator.SetTrigger("Open");
        if (liftAudioSource) liftAudioSource.Play();

        if (text)
        {
            text.text = string.Empty;
            text.maxVisibleCharacters = 0;
            text.alpha = 1f;
            for (int i = 0; i < finalLinesRuntime.Length; i++)
            {
                yield return TypeLine(finalLinesRuntime[i]);
                yield return new WaitForSeconds(visibleSeconds);
                // Every line except the last is cleared before the next one is typed, so the final
                // line stays visible through the 2-second wait.
                if (i < finalLinesRuntime.Length - 1)
                {
                    text.text = string.Empty;
                    text.maxVisibleCharacters = 0;
                    text.alpha = 1f;
                }
            }
        }

        yield return new WaitForSeconds(2f);
        SceneManager.LoadScene(mainMenuSceneName);
    }

    /// <summary>
    /// Reveals the line by raising maxVisibleCharacters over time rather than rebuilding the
    /// string, so the layout of the full line is fixed from the first frame.
    /// </summary>
    private IEnumerator TypeLine(string line)
    {
        if (!text) yield break;

        text.text = line;
        text.maxVisibleCharacters = 0;
        text.alpha = 1f;

        int total = line.Length;
        // Duration is length divided by speed, at least 0.01 seconds: halfway through a 1-second,
        // 38-character line, p is 0.5 and 19 characters show.
        float duration = Mathf.Max(0.01f, total / charsPerSecond);
        float t0 = Time.time;

        while (true)
        {
            // Clamp01 keeps p within 0..1, so the visible count never goes past the line length
            // even after a long frame.
            float p = Mathf.Clamp01((Time.time - t0) / duration);
            int visible = Mathf.RoundToInt(Mathf.Lerp(0, total, p));
            text.maxVisibleCharacters = visible;
            // The loop exits only after the full count has been written, so the last frame always
            // shows the whole line.
            if (p >= 1f) break;
            yield return null;
        }
    }

    /// <summary>
    /// Lerps alpha down to zero over fadeOutSeconds (at least 0.01), then resets the text and
    /// visible count so the next TypeLine starts blank.
    /// </summary>
    private IEnumerator FadeOutAndClear()
    {
        if (!text) yield break;

        // Starts from the current alpha, so a line that is already dimmed fades only the rest of
        // the way.
        float startA = text.alpha;
        float t0 = Time.time;
        float dur = Mathf.Max(0.01f, fadeOutSeconds);

        while (true)
        {
            float p = Mathf.Clamp01((Time.time - t0) / dur);
            text.alpha = Mathf.Lerp(startA, 0f, p);
            if (p >= 1f) break;
            yield return null;
        }

        text.text = string.Empty;
        text.maxVisibleCharacters = 0;
        text.alpha = 0f;
    }
}
