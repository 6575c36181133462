/*
 * Drives the Game scene through simulated keys, mouse and frames. GameSceneTest wraps scene state
 * (player, stage, cycle count, bullets, exit arrow) and input helpers, and GameTests checks
 * movement, stage changes, shooting, deaths, the ending, pausing, the spotlight and ghost input.
 * All checks go through GameObject lookups and the shared log, so a destroyed player reads as null
 * and sounds appear as log lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The Game scene as the example builds it, driven through keys, mouse and the frame loop.
/// </summary>
public abstract class GameSceneTest : SceneTest
{
    /// <summary>
    /// Null once the player object is gone; tests detect a death with RunUntil(() =&gt; Player ==
    /// null).
    /// </summary>
    protected static Transform Player => GameObject.Find("Player")?.transform;
    protected static int Stage => GameFlow.Instance.StageIndex;
    /// <summary>
    /// Read from PlayerPrefs, so it shows the count the game saved.
    /// </summary>
    protected static int Cycles => PlayerPrefs.GetInt("PlayerCycleCount");
    protected static int Bullets => Object.FindObjectsOfType<Bullet>(false).Length;
    /// <summary>
    /// GameObject.Find returns only active objects, so a hidden arrow reads as false.
    /// </summary>
    protected static bool ArrowShown => GameObject.Find("Arrow") != null;

    /// <summary>
    /// Matches whole lines after trimming trailing whitespace, so "[sound] shot" does not count
    /// "[sound] ghost_shot". MenuTests.Count, by contrast, counts substrings.
    /// </summary>
    protected int Count(string line) => Log.Split('\n').Count(l => l.TrimEnd() == line);

    /// <summary>
    /// Loads the scene and runs the frame that starts stage 0.
    /// </summary>
    protected static void StartGame()
    {
        Load("Game");
        Loop.Frame();
    }

    /// <summary>
    /// The press sets GetKeyDown until Input.EndFrame clears it, and the key stays held for the
    /// whole span.
    /// </summary>
    protected static void Hold(KeyCode key, float seconds)
    {
        Input.SetKey(key, true);
        Loop.Run(seconds);
        Input.SetKey(key, false);
    }

    /// <summary>
    /// Checks before each frame and once more after the last, so a condition already true costs no
    /// frame. Time advances in FrameTime steps: 1 s at a FrameTime of 0.02 gives 50 frames.
    /// </summary>
    protected static bool RunUntil(Func<bool> done, float seconds)
    {
        for (float t = 0f; t < seconds; t += Loop.FrameTime)
        {
            if (done()) return true;
            Loop.Frame();
        }
        return done();
    }

    /// <summary>
    /// Aims right along the ground and fires one shot, which reaches the dummy.
    /// </summary>
    protected static void ShootRight()
    {
        Input.mousePosition = new Vector3(1900, 302);
        // A 0.1 s hold gives one shot, and the 0.4 s that follows lets the bullet arrive.
        Hold(KeyCode.Mouse0, 0.1f);
        Loop.Run(0.4f);
    }

    protected static void WalkToExit()
    {
        // The stage is saved first so that any change ends the walk. The assert fails the test if
        // 4 s of walking right do not reach the exit.
        int stage = Stage;
        Input.SetKey(KeyCode.D, true);
        Assert.True(RunUntil(() => Stage != stage, 4f));
        Input.SetKey(KeyCode.D, false);
    }
}

public class GameTests : GameSceneTest
{
    [Fact]
    public void PlayerWalksRollsAlongAimJumpsAndFacesTheMouse()
    {
        StartGame();
        Hold(KeyCode.D, 1f);
        // From the start near x = -9.5, one second of walking ends 7.7 to 8.3 units to the right.
        Assert.InRange(Player.position.x, -1.8f, -1.2f);

        // With the mouse at the left edge the aim points left. The roll follows the aim and
        // carries the player roughly 3 to 4 units left, flipping the sprite and the fire point.
        Input.mousePosition = new Vector3(0, 302);
        Hold(KeyCode.LeftShift, 0.05f);
        Loop.Run(0.4f);
        Assert.InRange(Player.position.x, -5.4f, -4.7f);
        Assert.True(GameObject.Find("Sprite").transform.localScale.x < 0f);
        Assert.True(Find<Shooter>("Player").FirePoint.right.x < -0.99f);

        Hold(KeyCode.Space, 0.05f);
        Loop.Run(0.15f);
        // 0.2 s after pressing Space the player is above y = -1, well over the ground level near
        // -2.2.
        Assert.True(Player.position.y > -1f);
    }

    [Fact]
    public void ClearingStageZeroAndLeavingRightStartsStageOneWithAGhost()
    {
        StartGame();
        Assert.InRange(Player.position.x, -9.55f, -9.45f);
        Assert.Single(Object.FindObjectsOfType<DummyEnemy>(false));
        Assert.False(ArrowShown);

        ShootRight();
        Assert.True(ArrowShown);
        WalkToExit();

        Assert.Equal(1, Stage);
        // Stage 1 is shown as level 2.
        Assert.Contains("[text] LevelText: 2", Log);
        Assert.InRange(Player.position.x, -9.55f, -9.2f);
        var ghost = Assert.Single(Object.FindObjectsOfType<GhostReplayer>(false));
        // The ghost starts at the right edge, mirroring the player's start on the left.
        Assert.InRange(ghost.transform.position.x, 9.2f, 9.5f);
        Assert.False(ArrowShown);
    }

    [Fact]
    public void HeldFireShootsAtFireRateAndBulletsReturnOnHitOrAtLifeEnd()
    {
        StartGame();
        Input.mousePosition = new Vector3(1900, 302);
        Hold(KeyCode.Mouse0, 0.5f);
        // Four shots in 0.5 s of holding, with the first at the press, put the interval between
        // about 0.125 and 0.167 s.
        Assert.Equal(4, Count("[sound] shot"));
        Loop.Run(1f);
        Assert.Empty(Object.FindObjectsOfType<DummyEnemy>(false));
        Assert.Equal(0, Bullets);

        var shooter = Find<Shooter>("Player");
        // canFire does not block FireDirection: the shot count still rises to 5.
        shooter.canFire = false;
        shooter.FireDirection(new Vector2(0f, 1f));
        Assert.Equal(5, Count("[sound] shot"));
        // A bullet that hits nothing is still alive 14.5 s after firing, above y = 300, and gone
        // one second later.
        Loop.Run(14.5f);
        Assert.True(Object.FindObjectsOfType<Bullet>(false).Single().transform.position.y > 300f);
        Loop.Run(1f);
        Assert.Equal(0, Bullets);
    }

    [Fact]
    public void DummyInTimedModeFiresOneBulletAtThePlayerAfterItsDelay()
    {
        StartGame();
        var dummy = Find<DummyOneShotShooter>("Dummy(Clone)");
        // Switches to timed mode, then disables and enables the component. The asserts that follow
        // time the shot from here: no bullet at 0.55 s, one by 0.65 s.
        Scenes.Set(dummy, ("fireWhenPlayerEnters", false));
        dummy.enabled = false;
        dummy.enabled = true;

        Loop.Run(0.55f);
        Assert.Equal(0, Bullets);
        Loop.Run(0.1f);
        Assert.Equal(1, Bullets);
        Assert.True(RunUntil(() => Player == null, 1f));
        Assert.Equal(1, Cycles);
    }

    [Fact]
    public void PlayerShotDeadCountsACycleAndReloadsTheLevelAfterDelay()
    {
        StartGame();
        // The dummy stays silent for 1.5 s while the player is far away. Walking right for 1.2 s
        // brings the player close enough to be shot.
        Loop.Run(1.5f);
        Assert.Equal(0, Bullets);
        Hold(KeyCode.D, 1.2f);
        Assert.True(RunUntil(() => Player == null, 1f));

        Assert.Equal(1, Cycles);
        Assert.Contains("[prefs] saved PlayerCycleCount=1", Log);
        Assert.Contains("[sound] player_death", Log);
        Assert.NotNull(GameObject.Find("DeathVfx(Clone)"));
        // The reload comes between 1.2 and 1.3 s after the death was seen; the first load counted
        // is StartGame's.
        Loop.Run(1.2f);
        Assert.Equal(1, Count("[scene] Game loaded"));
        Loop.Run(0.1f);
        Assert.Equal(2, Count("[scene] Game loaded"));
        Assert.NotNull(Player);
    }

    [Fact]
    public void GhostReplaysTheRunMirroredAndItsShotKillsThePlayerAtTheLeftEdge()
    {
        StartGame();
        ShootRight();
        WalkToExit();

        // After the stage change, the ghost's single shot kills the player within 1.5 s.
        Assert.True(RunUntil(() => Player == null, 1.5f));
        Assert.Equal(1, Count("[sound] ghost_shot"));
        Assert.Equal(1, Cycles);
    }

    [Fact]
    public void AfterAMinuteOnStageZeroTheLiftOpensTheClosingLinesTypeAndMenuLoads()
    {
        // The closing line later quotes this saved count of 3.
        PlayerPrefs.SetInt("PlayerCycleCount", 3);
        StartGame();
        Loop.Run(1f);
        Assert.Contains("[text] MonologueText: ", Log);
        // At 60.5 s the lift has opened, the player has lost its Shooter and GameFlow is disabled.
        // Holding D then leaves the player at the start.
        Loop.Run(59.5f);
        Assert.Contains("[sound] lift_open", Log);
        Assert.Null(Player.GetComponent<Shooter>());
        Assert.False(Find<GameFlow>("GameFlow").enabled);
        Hold(KeyCode.D, 0.5f);
        Assert.InRange(Player.position.x, -9.55f, -9.45f);

        // The menu loads between 80.5 and 85.5 s, after the closing line has typed out the count.
        Loop.Run(20f);
        Assert.DoesNotContain("[scene] Menu loaded", Log);
        Loop.Run(5f);
        Assert.Contains("[text] MonologueText: Потребовалось 3 циклов", Log);
        Assert.Contains("[scene] Menu loaded", Log);
    }

    [Fact]
    public void EscapeFreezesThePlayerAndEscapeAgainResumes()
    {
        StartGame();
        Hold(KeyCode.Escape, 0.05f);
        Assert.True(PauseManager.IsPaused);
        Hold(KeyCode.D, 0.5f);
        // Paused, half a second of D leaves the player at the start; unpaused, the same hold
        // carries the player past x = -6.
        Assert.InRange(Player.position.x, -9.55f, -9.45f);

        Hold(KeyCode.Escape, 0.05f);
        Assert.False(PauseManager.IsPaused);
        Hold(KeyCode.D, 0.5f);
        Assert.True(Player.position.x > -6f);
    }

    [Fact]
    public void SpotlightDipsTwiceThenWaitsThreeToEightSeconds()
    {
        StartGame();
        var light = GameObject.Find("Spotlight").GetComponent<Light>();
        float full = light.intensity;
        var dips = new List<float>();
        bool low = false;
        for (int i = 0; i < 60 * 30; i++)
        {
            Loop.Frame();
            // Each frame the light is at full intensity or exactly 20% of it. A dip is recorded on
            // the frame it falls.
            Assert.True(light.intensity == full || Mathf.Abs(light.intensity - full * 0.2f) < 1e-5f);
            if (!low && light.intensity < full) dips.Add(Time.time);
            low = light.intensity < full;
        }
        // Dips come in pairs about 0.3 s apart, with 3 to 8 s between pairs. The first dip comes 3
        // to 8 s in.
        Assert.InRange(dips.Count, 6, 20);
        Assert.InRange(dips[0], 3f, 8.1f);
        for (int i = 0; i + 1 < dips.Count; i += 2)
        {
            Assert.InRange(dips[i + 1] - dips[i], 0.28f, 0.36f);
            if (i + 2 < dips.Count) Assert.InRange(dips[i + 2] - dips[i + 1], 3.1f, 8.2f);
        }
    }

    [Fact]
    public void GhostInputReadsBackARecordedFrame()
    {
        var input = new GhostInput();
        // A recorded move of 3 reads as 1 and -2 as -1, and an aim angle of 90 degrees gives the
        // unit vector (0, 1).
        input.SetRaw(3f, true, true, true, 90f);
        Assert.Equal(1f, input.MoveX);
        Assert.True(input.JumpDown && input.RollDown && input.ShootHeld);
        Assert.InRange(input.AimDir.x, -1e-5f, 1e-5f);
        Assert.InRange(input.AimDir.y, 0.9999f, 1.0001f);

        // ClearEdges drops the one-frame jump and roll presses but keeps fire held.
        input.ClearEdges();
        Assert.False(input.JumpDown || input.RollDown);
        Assert.True(input.ShootHeld);
        input.SetRaw(-2f, false, false, false, 180f);
        Assert.Equal(-1f, input.MoveX);
    }
}
