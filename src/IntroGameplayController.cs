/*
 * Runs a tutorial as numbered stages. Each call to OnTriggerReached moves the player back to a
 * spawn point, shows only that stage's obstacle or target, switches abilities and firing, and
 * shows a hint. Setup first turns every ability, firing and phase object off, then enters stage 1.
 * Stage 5 records tutorial completion in PlayerPrefs and loads the game scene after a delay. After
 * Setup, stages only switch player abilities on, never off, so what a stage allows depends on the
 * stages that ran before it.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class IntroGameplayController : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key set to 1 when stage 5 is reached.
    /// </summary>
    private const string TutorialCompletedKey = "TutorialCompleted";

    [Header("References")]
    [SerializeField] private GameObject player;
    [SerializeField] private PlayerController playerController;
    [SerializeField] private TextMeshProUGUI hintText;
    [SerializeField] private Transform playerSpawnPos;

    [Header("Shooter (для шага 4)")]
    [Tooltip("Укажи компонент Shooter на игроке. На шаге 4 выставим canFire = true.")]
    [SerializeField] private MonoBehaviour shooter;

    [Header("Phase Objects (включаются по шагам)")]
    [SerializeField] private GameObject jumpObject;     // прыжок препятствия (шаг 2)
    [SerializeField] private GameObject rollObject;     // перекат препятствия (шаг 3)
    [SerializeField] private GameObject shootObject;    // мишень (шаг 4)

    [Header("Hints")]
    [TextArea][SerializeField] private string moveHint = "A / D — Двигаться";
    [TextArea][SerializeField] private string jumpHint = "Пробел — Прыжок";
    [TextArea][SerializeField] private string rollHint = "Shift — Перекат";
    [TextArea][SerializeField] private string shootHint = "ЛКМ — Стрелять";
    [TextArea][SerializeField] private string hurryText = "Слышишь? Это близко… Нужно торопиться!";

    [Header("SFX")]
    [SerializeField] private AudioSource sfx;
    [SerializeField] private AudioClip explosionClip;

    [Header("Flow")]
    [SerializeField] private string gameSceneName = "Game";
    [SerializeField] private float loadDelay = 1.2f;

    private int stage = 0;

    // Можно оставить сигнатуру, но передавать null — старт делает триггер stage=1
    public void Setup(MonoBehaviour director = null)
    {
        if (playerController)
        {
            playerController.EnableMovement(false);
            playerController.EnableJump(false);
            playerController.EnableRoll(false);
        }

        SetShooterCanFire(false);
        TogglePhaseObjects(jumpOn: false, rollOn: false, shootOn: false);

        // единый старт
        OnTriggerReached(1);
    }

    public void OnTriggerReached(int triggerStage)
    {
        stage = triggerStage;
        // Every call, including numbers with no case below, first returns the player to the spawn
        // point.
        TeleportPlayerToSpawn();

        switch (triggerStage)
        {
            case 1: // ТОЛЬКО движение
                TogglePhaseObjects(false, false, false);
                SetShooterCanFire(false);
                if (playerController) playerController.EnableMovement(true);
                ShowHint(moveHint);
                break;

            case 2: // движение + ПРЫЖОК + препятствие прыжка
                TogglePhaseObjects(true, false, false);
                SetShooterCanFire(false);
                if (playerController)
                {
                    playerController.EnableMovement(true);
                    playerController.EnableJump(true);
                }
                ShowHint(jumpHint);
                break;

            case 3: // + ПЕРЕКАТ + препятствие переката
                // Only the roll obstacle is shown. Jump stays enabled on the player if stage 2
                // ran, since nothing here turns it off.
                TogglePhaseObjects(false, true, false);
                SetShooterCanFire(false);
                if (playerController)
                {
                    playerController.EnableMovement(true);
                    playerController.EnableRoll(true);
                }
                ShowHint(rollHint);
                break;

            case 4: // + СТРЕЛЬБА + мишень
                TogglePhaseObjects(false, false, true);
                SetShooterCanFire(true);
                // Only movement is switched on here; jump and roll keep whatever earlier stages
                // left.
                if (playerController) playerController.EnableMovement(true);
                ShowHint(shootHint);
                break;

            case 5: // демо завершено
                TogglePhaseObjects(false, false, false);
                SetShooterCanFire(false);
                ShowHint(hurryText);

                if (sfx && explosionClip) sfx.PlayOneShot(explosionClip);

                // отметить туториал как пройденный и загрузить основную игру
                PlayerPrefs.SetInt(TutorialCompletedKey, 1);
                // Save writes the flag to disk before the scene changes.
                PlayerPrefs.Save();
                // The delay leaves time for the hint and explosion sound before the scene loads.
                // nameof keeps this call in step if LoadGameScene is renamed.
                Invoke(nameof(LoadGameScene), loadDelay);
                break;
        }
    }

    private void TeleportPlayerToSpawn()
    {
        if (player && playerSpawnPos)
            player.transform.position = playerSpawnPos.position;
    }

    private void TogglePhaseObjects(bool jumpOn, bool rollOn, bool shootOn)
    {
        if (jumpObject) jumpObject.SetActive(jumpOn);
        if (rollObject) rollObject.SetActive(rollOn);
        if (shootObject) shootObject.SetActive(shootOn);
    }

    private void ShowHint(string text)
    {
        if (!hintText) return;
        hintText.text = text;
        hintText.alpha = 1f;
    }

    private void LoadGameScene()
    {
        // An empty scene name leaves the current scene loaded.
        if (!string.IsNullOrEmpty(gameSceneName))
            SceneManager.LoadScene(gameSceneName);
    }

    private void SetShooterCanFire(bool on)
    {
        if (!shooter) return;

        var t = shooter.GetType();
        // GetField with only a name finds public members. A private canFire field therefore falls
        // through to the property check and then to the fallback.
        var f = t.GetField("canFire");
        if (f != null && f.FieldType == typeof(bool))
        {
            f.SetValue(shooter, on);
            return;
        }
        var p = t.GetProperty("canFire");
        if (p != null && p.PropertyType == typeof(bool) && p.CanWrite)
        {
            p.SetValue(shooter, on, null);
            return;
        }

        // With no bool canFire field and no writable property, the whole component is enabled or
        // disabled instead.
        shooter.enabled = on; // фоллбек
    }
}
