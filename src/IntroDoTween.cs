/*
 * Plays a three-step intro as one DOTween sequence. First a single framed panel fades in with
 * typed text and a sound. Then two panels are laid out side by side and fade in with the second
 * text. Finally both fade out and the intro gameplay is switched on. Awake puts the UI in its
 * starting state, Start builds and plays the sequence, and the helpers return tweens even for null
 * references, so each step keeps its timing. Each step's opening callback stops the previous
 * step's typing through the shared currentTyping.
 */
using System;
using TMPro;
using UnityEngine;
using DG.Tweening;

public class IntroDoTween : MonoBehaviour
{
    [Header("Frames (UI)")]
    [SerializeField] private RectTransform frame1;
    [SerializeField] private RectTransform frame2;

    [SerializeField] private CanvasGroup cg1;
    [SerializeField] private CanvasGroup cg2;

    [Header("Texts (TMP)")]
    [SerializeField] private TextMeshProUGUI text1;
    [SerializeField] private TextMeshProUGUI text2;

    [Header("Audio")]
    [SerializeField] private AudioSource sfx;
    [SerializeField] private AudioClip sfxStep1;
    [SerializeField] private AudioClip sfxStep2;

    [Header("Step 1 Layout")]
    [SerializeField] private Vector2 s1_pos = new Vector2(0, 0);
    [SerializeField] private Vector2 s1_size = new Vector2(1000, 1000);
    [SerializeField] private float s1_fadeIn = 0.5f;
    [SerializeField] private float s1_hold = 1.2f;
    [SerializeField] private float s1_typeSpeed = 40f;
    [TextArea][SerializeField] private string s1_text;

    [Header("Step 2 Layout")]
    [SerializeField] private Vector2 s2_f1_pos = new Vector2(-500, 0);
    [SerializeField] private Vector2 s2_f1_size = new Vector2(750, 750);
    [SerializeField] private Vector2 s2_f2_pos = new Vector2(500, 0);
    [SerializeField] private Vector2 s2_f2_size = new Vector2(750, 750);
    [SerializeField] private float s2_fadeInBoth = 0.5f;
    [SerializeField] private float s2_hold = 1.0f;
    [SerializeField] private float s2_typeSpeed = 40f;
    [TextArea][SerializeField] private string s2_text;

    [Header("Step 3 (show gameplay)")]
    [SerializeField] private float s3_fadeOutBoth = 0.35f;

    [Header("Intro Gameplay")]
    [SerializeField] private GameObject introCamera;
    [SerializeField] private GameObject introGameplay;
    [SerializeField] private IntroGameplayController gameplayController;

    public Action OnIntroComplete;

    private Sequence step1Block, step2Block, step3Block;
    private Tween currentTyping;
    /// <summary>
    /// Set by each step's opening callback to 1, 2 or 3.
    /// </summary>
    private int currentStep = 0;

    void Awake()
    {
        SafeSetActive(frame1, true);
        SafeSetActive(frame2, false);

        SetAlpha(cg1, 0f);
        SetAlpha(cg2, 0f);

        // Only frame1 is placed here; frame2 is positioned when step 2 activates it.
        Place(frame1, s1_pos, s1_size);

        PrepareTMP(text1, "", 0);
        PrepareTMP(text2, "", 0);

        if (introCamera) introCamera.SetActive(false);
        if (introGameplay) introGameplay.SetActive(false);
    }

    void Start()
    {
        BuildSequence().Play();
    }

    private Sequence BuildSequence()
    {
        // Each step block is appended to root, so the steps run one after another. Inside a block,
        // Join starts a tween together with the previous Append, so a step lasts as long as its
        // longest fade or typing, plus the hold. Example: a 0.5 s fade with 80 characters at 40
        // per second gives 2 s, plus a 1.2 s hold, for 3.2 s.
        Sequence root = DOTween.Sequence();

        // ---- STEP 1 ----
        step1Block = DOTween.Sequence()
            .AppendCallback(() => { currentStep = 1; StopTyping(); })
            .Append(FadeCG(cg1, 1f, s1_fadeIn))
            .Join(TypeTextSeq(text1, s1_text, s1_typeSpeed))
            .Join(PlaySfxOnce(sfx, sfxStep1))
            .AppendInterval(s1_hold);

        root.Append(step1Block);

        // ---- STEP 2 ----
        step2Block = DOTween.Sequence()
            .AppendCallback(() => { currentStep = 2; ClearAllTexts(); StopTyping(); })
            .Append(FadeCG(cg1, 0f, 0.01f))
            .AppendCallback(() =>
            {
                // The layout changes while cg1 sits at zero alpha after the 0.01 s fade, so frame1
                // does not visibly jump to its new place.
                Place(frame1, s2_f1_pos, s2_f1_size);
                SafeSetActive(frame2, true);
                Place(frame2, s2_f2_pos, s2_f2_size);
                SetAlpha(cg2, 0f);
            })
            .Append(FadeCG(cg1, 1f, s2_fadeInBoth))
            .Join(FadeCG(cg2, 1f, s2_fadeInBoth))
            .Join(TypeTextSeq(text2, s2_text, s2_typeSpeed))
            .Join(PlaySfxOnce(sfx, sfxStep2))
            .AppendInterval(s2_hold);

        root.Append(step2Block);

        // ---- STEP 3 ----
        step3Block = DOTween.Sequence()
            .AppendCallback(() => { currentStep = 3; ClearAllTexts(); StopTyping(); })
            .Append(FadeCG(cg1, 0f, s3_fadeOutBoth))
            .Join(FadeCG(cg2, 0f, s3_fadeOutBoth))
            .AppendCallback(() =>
            {
                // Frames are deactivated only after the fade-out tweens have finished.
                SafeSetActive(frame1, false);
                SafeSetActive(frame2, false);

                if (introCamera) introCamera.SetActive(true);
                if (introGameplay) introGameplay.SetActive(true);

                if (gameplayController)
                {
                    // Setup disables abilities and enters stage 1. The OnTriggerReached(0) after
                    // it sets stage to 0 and moves the player to spawn again. No case handles 0,
                    // so the stage 1 setup stays in place.
                    gameplayController.Setup(this);
                    gameplayController.OnTriggerReached(0);
                }

                // Raised last, after the gameplay objects are active.
                OnIntroComplete?.Invoke();
            });

        root.Append(step3Block);

        return root;
    }

    // ---------------- Helpers ----------------

    private void Place(RectTransform rt, Vector2 anchoredPos, Vector2 size)
    {
        if (!rt) return;
        rt.anchoredPosition = anchoredPos;
        rt.sizeDelta = size;
    }

    private void SafeSetActive(RectTransform rt, bool on)
    {
        // Skips SetActive when the object is already in the requested state.
        if (rt && rt.gameObject.activeSelf != on) rt.gameObject.SetActive(on);
    }

    private void SetAlpha(CanvasGroup cg, float a)
    {
        if (!cg) return;
        cg.alpha = a;
        // Raycast blocking and interaction follow visibility, with a small threshold so a fully
        // faded group does not catch clicks.
        cg.blocksRaycasts = a > 0.001f;
        cg.interactable = a > 0.001f;
    }

    private Tween FadeCG(CanvasGroup cg, float to, float dur)
    {
        // A missing group still yields a delay of the same length, so the sequence keeps its
        // timing.
        if (!cg) return DOVirtual.DelayedCall(dur, null);
        // Tweens alpha only; blocksRaycasts and interactable keep the values SetAlpha last gave
        // them.
        return DOTween.To(() => cg.alpha, v => cg.alpha = v, to, dur);
    }

    private Sequence TypeTextSeq(TextMeshProUGUI tmp, string content, float charsPerSec)
    {
        Sequence seq = DOTween.Sequence();
        // A missing text object, empty content, or a speed at or below 0.01 characters per second
        // yields an empty sequence, which adds no time to the step.
        if (!tmp || string.IsNullOrEmpty(content) || charsPerSec <= 0.01f)
            return seq;

        // Duration grows with text length: 120 characters at 40 per second type for 3 s.
        float dur = content.Length / charsPerSec;

        Tween typing = null;
        // Text and visibility are set when the sequence reaches this callback, not when it is
        // built, so the text stays hidden until its step begins.
        seq.AppendCallback(() =>
        {
            tmp.alpha = 1f;
            tmp.text = content;
            tmp.maxVisibleCharacters = 0;
            // Taken when this step's typing begins, so the next step's StopTyping stops this one.
            currentTyping = typing;
        });

        // Reveals characters linearly by tweening maxVisibleCharacters from its current value,
        // which is 0 after the callback, up to the full length.
        typing = DOTween.To(() => tmp.maxVisibleCharacters,
            x => tmp.maxVisibleCharacters = x,
            content.Length, dur).SetEase(Ease.Linear);

        seq.Append(typing);
        return seq;
    }

    private void StopTyping()
    {
        // IsActive is false for a tween that has already been killed, so such a tween is left
        // alone.
        if (currentTyping != null && currentTyping.IsActive())
        {
            currentTyping.Kill();
            currentTyping = null;
        }
    }

    private Tween PlaySfxOnce(AudioSource source, AudioClip clip, float volume = 1f)
    {
        // A zero-length tween in both cases, so it can be joined without lengthening the step.
        if (!source || !clip) return DOVirtual.DelayedCall(0f, null);
        return DOVirtual.DelayedCall(0f, () => source.PlayOneShot(clip, volume));
    }

    private void PrepareTMP(TextMeshProUGUI tmp, string text, float alpha = 0f)
    {
        if (!tmp) return;
        // Null text becomes an empty string.
        tmp.text = text ?? "";
        tmp.alpha = alpha;
        tmp.maxVisibleCharacters = 0;
    }

    private void ClearAllTexts()
    {
        // Each text is emptied and hidden so the next step starts blank.
        if (text1) { text1.text = ""; text1.maxVisibleCharacters = 0; text1.alpha = 0f; }
        if (text2) { text2.text = ""; text2.maxVisibleCharacters = 0; text2.alpha = 0f; }
    }
}
