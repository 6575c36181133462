/*
 * Runs the stage loop as a scene singleton. Stage 0 spawns a dummy enemy; each later stage spawns
 * one ghost for every earlier run that was recorded when the player left through the right.
 * EnemyKillable components raise and lower aliveEnemies, and at zero the arrow shows and the exit
 * trigger turns on. Leaving through it saves the recorder's snapshot into the ghost list and
 * starts the next stage, which destroys the old enemies, teleports the player off the left edge
 * and clears the recorder.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameFlow : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; any later duplicate destroys its own GameObject.
    /// </summary>
    public static GameFlow Instance { get; private set; }

    [Header("UI")]
    [SerializeField] private TextMeshProUGUI levelTextWorld; 

    [Header("Refs")]
    [SerializeField] private Transform player;
    [SerializeField] private Rigidbody2D playerRb;
    [SerializeField] private Camera mainCamera;
    [SerializeField] private ArrowHint arrowHint;
    [SerializeField] private Collider2D exitZoneRight;

    [Header("Spawns")]
    [SerializeField] private Transform dummySpawn; 
    [SerializeField] private GameObject dummyEnemyPrefab; 
    [SerializeField] private Transform ghostSpawnRight; 
    [SerializeField] private GhostReplayer ghostPrefab; 

    [Header("Record")]
    [SerializeField] private InputRecorder recorder; 

    [Header("Settings")]
    [SerializeField] private float leftOffscreenMargin = 0.6f;
    [SerializeField] private float restartDelay = 0.5f;

    /// <summary>
    /// One frame array per completed stage, kept for the whole scene, so reaching stage N through
    /// the exit spawns N ghosts.
    /// </summary>
    private readonly List<InputFrame[]> ghosts = new(); 
    /// <summary>
    /// Kept up to date by EnemyKillable enable and disable calls and never allowed below zero.
    /// </summary>
    private int aliveEnemies;
    private bool canExitRight;

    public int StageIndex { get; private set; } 

    private void Awake()
    {
        if (Instance && Instance != this) { Destroy(gameObject); return; }
        Instance = this;

        if (!mainCamera) mainCamera = Camera.main;

        arrowHint?.Hide();
        if (exitZoneRight) exitZoneRight.enabled = false;

        UpdateLevelUI();
    }

    private void Start()
    {
        StartStage(0);
    }

    public void StartStage(int index)
    {
        // Set before UpdateLevelUI so the label shows the new number.
        StageIndex = index;

        CleanupStage();
        HideExit();
        UpdateLevelUI();
        TeleportPlayerToLeftEdge();

        if (StageIndex == 0)
        {
            if (dummyEnemyPrefab && dummySpawn)
                Instantiate(dummyEnemyPrefab, dummySpawn.position, Quaternion.identity);
        }
        else
        {
            for (int i = 0; i < ghosts.Count; i++)
            {
                // Ghosts appear at ghostSpawnRight, or at the player's position if that spawn
                // point is not set.
                var g = Instantiate(ghostPrefab,
                    ghostSpawnRight ? ghostSpawnRight.position : player.position,
                    Quaternion.identity);
                g.Load(ghosts[i]);
            }
        }

        // Cleared after the teleport so the next snapshot covers only this stage's run.
        recorder?.Clear();

        // Ghosts register themselves in OnEnable during Instantiate, so this recount already sees
        // them.
        UpdateArrowState();
    }

    public void HandleExitRight(Transform who)
    {
        if (!canExitRight) return;
        if (who != player) return;

        // 1) сохранить запись
        if (recorder != null)
            ghosts.Add(recorder.GetSnapshot());

        // 2) старт следующего этапа
        StartStage(StageIndex + 1);
    }

    public void RegisterEnemy()
    {
        aliveEnemies++;
        UpdateArrowState();
    }
    public void UnregisterEnemy()
    {
        // The clamp keeps an extra unregister from pushing the count negative and locking the
        // exit.
        aliveEnemies = Mathf.Max(0, aliveEnemies - 1);
        UpdateArrowState();
    }

    private void UpdateArrowState()
    {
        bool cleared = (aliveEnemies == 0);
        canExitRight = cleared; 

        if (arrowHint)
        {
            if (cleared) arrowHint.Show();
            else arrowHint.Hide();
        }

        if (exitZoneRight) exitZoneRight.enabled = cleared;
    }

    private void HideExit()
    {
        canExitRight = false;
        arrowHint?.Hide();
        if (exitZoneRight) exitZoneRight.enabled = false;
    }

    private void TeleportPlayerToLeftEdge()
    {
        if (!player || !mainCamera) return;

        var camPos = mainCamera.transform.position;
        // Half the visible width of an orthographic camera: with size 5 and aspect 16/9 that is
        // about 8.89, so with the camera at x 0 and margin 0.6 the player lands at about x -9.49.
        float halfWidth = mainCamera.orthographicSize * mainCamera.aspect;

        var pos = player.position;
        pos.x = camPos.x - halfWidth - leftOffscreenMargin;
        player.position = pos;

        // Zeroing velocity keeps momentum from the last stage from carrying into the new one.
        if (playerRb) playerRb.velocity = Vector2.zero;
    }

    private void UpdateLevelUI()
    {
        // StageIndex is 0-based, so the label shows 1 for the first stage.
        if (levelTextWorld)
            levelTextWorld.text = (StageIndex + 1).ToString();
    }

    private void CleanupStage()
    {
        // The true argument takes inactive objects too, so killed enemies and ghosts of earlier
        // stages are destroyed here instead of piling up.
        foreach (var e in FindObjectsOfType<EnemyKillable>(true))
            Destroy(e.gameObject);

        // Reset by hand because every tracked enemy was just destroyed.
        aliveEnemies = 0;
    }

    public void ReloadLevel1()
    {
        // Invoke runs on scaled time, so this delay does not pass while timeScale is 0.
        Invoke(nameof(ReloadScene), 1.25f);
    }

    public void ReloadScene()
    {
        // timeScale survives a scene load, so a paused value would otherwise carry into the
        // reloaded scene.
        Time.timeScale = 1f;                
        Debug.Log("Reloading scene");
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
