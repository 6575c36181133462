using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the frames of the current run, one per physics step, stamped in physics time since Clear.
/// </summary>
public class InputRecorder : MonoBehaviour
{
    private readonly List<InputFrame> frames = new();
    private float t;
    private bool shotPending;

    /// <summary>
    /// Starts a new run; a shot still pending from the old run is dropped.
    /// </summary>
    public void Clear()
    {
        frames.Clear();
        t = 0f;
        shotPending = false;
    }

    /// <summary>
    /// Shots fired between physics steps belong to the next recorded frame.
    /// </summary>
    public void NotifyShotFired()
    {
        shotPending = true;
    }

    /// <summary>
    /// Called once per physics step. The time is accumulated the same way GhostReplayer counts it,
    /// so the first frame after Clear carries one fixed step and is applied on the ghost's first
    /// step.
    /// </summary>
    public void Record(InputFrame frame)
    {
        t += Time.fixedDeltaTime;
        frame.t = t;
        frame.shotFired = shotPending;
        shotPending = false;
        frames.Add(frame);
    }

    public InputFrame[] GetSnapshot() => frames.ToArray();
}
