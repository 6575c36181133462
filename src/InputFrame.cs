/*
 * Holds one recorded frame of input: movement, button presses, aim angle, and which actions took
 * effect.
 */
using System;
using UnityEngine;

[Serializable]
public struct InputFrame
{
    public float t;
    public float moveX;
    public bool jumpDown;
    public bool rollDown;
    public bool shootDown;
    public float aimAngleDeg;
    public bool jumpAccepted;
    public bool rollStarted;
    public bool shotFired;
}
