using UnityEngine;

/// <summary>
/// Escape toggles the pause; paused time is frozen through timeScale while Update keeps running.
/// </summary>
public class PauseManager : MonoBehaviour
{
    public static bool IsPaused { get; private set; }

    /// <summary>
    /// Loading or reloading a scene destroys this object and creates a new one, and both reset,
    /// so a scene never starts paused.
    /// </summary>
    private void Awake()
    {
        SetPaused(false);
    }

    private void OnDestroy()
    {
        SetPaused(false);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            SetPaused(!IsPaused);
    }

    private void SetPaused(bool paused)
    {
        IsPaused = paused;
        Time.timeScale = paused ? 0f : 1f;
    }
}
