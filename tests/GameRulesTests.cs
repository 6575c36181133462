/*
 * Checks edge rules of the Game scene through the GameSceneTest helpers. These cover bullets
 * sparing their owner's tag, the exit staying shut until the last enemy dies, a player dying only
 * once, the jump and fire gates, the ending's stage limit, and the ghost's mirrored replay and
 * lifetime. Each test starts with StartGame and moves time forward only by Loop frames, so every
 * range asserted is in simulated seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class GameRulesTests : GameSceneTest
{
    [Fact]
    public void BulletSparesATargetCarryingItsOwnersTag()
    {
        StartGame();
        // Giving the dummy the shooter's own tag makes the shot pass it by: one shot sound, the
        // bullet gone, the dummy alive and no exit arrow.
        GameObject.Find("Dummy(Clone)").tag = "Player";
        ShootRight();
        Assert.Equal(1, Count("[sound] shot"));
        Assert.Equal(0, Bullets);
        Assert.NotNull(GameObject.Find("Dummy(Clone)"));
        Assert.False(ArrowShown);
    }

    [Fact]
    public void ExitStaysShutWhileAnEnemyLivesAndArrowShowsWhenTheLastFalls()
    {
        StartGame();
        // The copy spawns at x = 3 under another name, so after the shot Find("Dummy(Clone)") sees
        // only the first dummy, which is now dead.
        var second = Object.Instantiate(GameObject.Find("Dummy(Clone)"), new Vector3(3f, Scenes.BodyY, 0f), Quaternion.identity);
        ShootRight();
        Assert.Null(GameObject.Find("Dummy(Clone)"));
        Assert.True(second.activeSelf);
        Assert.False(ArrowShown);

        // Teleported to x = 8 and walking right for 0.6 s, the player passes x = 10 with the stage
        // still 0, because an enemy still lives.
        Player.position = new Vector3(8f, Scenes.BodyY, 0f);
        Hold(KeyCode.D, 0.6f);
        Assert.True(Player.position.x > 10f);
        Assert.Equal(0, Stage);

        // Killing the last enemy shows the arrow, and one more 0.05 s frame run past x = 10 enters
        // stage 1.
        second.GetComponent<EnemyKillable>().Die();
        Assert.True(ArrowShown);
        Loop.Run(0.05f);
        Assert.Equal(1, Stage);
    }

    [Fact]
    public void SecondDeathOfThePlayerCountsOnce()
    {
        StartGame();
        var killable = Find<PlayerKillable>("Player");
        // Calling Die twice must add one cycle, one death sound and one reload, so the log holds
        // two loads: StartGame's and the reload.
        killable.Die();
        killable.Die();
        Loop.Run(1.5f);
        Assert.Equal(1, Cycles);
        Assert.Equal(1, Count("[sound] player_death"));
        Assert.Equal(2, Count("[scene] Game loaded"));
    }

    [Fact]
    public void JumpIsRefusedInTheAirAndWhileJumpingIsOff()
    {
        StartGame();
        // Starts far below any reachable height, so the first frame sets the peak.
        float peak = -10f;
        Hold(KeyCode.Space, 0.05f);
        Loop.Run(0.15f);
        // This second press comes 0.2 s after the first, while the player is still airborne, so it
        // must not lift the peak above 1.5 or keep the player from landing near y = -2.2.
        Hold(KeyCode.Space, 0.05f);
        for (int i = 0; i < 90; i++)
        {
            Loop.Frame();
            peak = Mathf.Max(peak, Player.position.y);
        }
        Assert.InRange(peak, 0.5f, 1.5f);
        Assert.InRange(Player.position.y, -2.25f, -2.15f);

        // With jumping switched off, a press on the ground leaves the height unchanged.
        Find<PlayerController>("Player").EnableJump(false);
        Hold(KeyCode.Space, 0.05f);
        Loop.Run(0.2f);
        Assert.InRange(Player.position.y, -2.25f, -2.15f);
    }

    [Fact]
    public void PausedInputReadsNeutralAndShooterHoldsFireWhilePausedRollingOrSwitchedOff()
    {
        StartGame();
        Hold(KeyCode.Escape, 0.05f);
        Input.mousePosition = new Vector3(0, 900);
        var keys = new[] { KeyCode.D, KeyCode.Space, KeyCode.LeftShift, KeyCode.Mouse0 };
        foreach (var key in keys)
        {
            Input.SetKey(key, true);
        }
        // Built directly while paused, the input reads neutral even with keys held: no move, no
        // edges, and aim to the right despite the mouse at the left.
        var input = new DesktopInput(Camera.main, Player);
        Assert.Equal(0f, input.MoveX);
        Assert.False(input.JumpDown || input.RollDown || input.ShootHeld);
        Assert.Equal(Vector2.right, input.AimDir);
        Loop.Run(0.5f);
        foreach (var key in keys)
        {
            Input.SetKey(key, false);
        }
        Hold(KeyCode.Escape, 0.05f);
        Assert.Equal(0, Count("[sound] shot"));

        // Firing during the 0.15 s after a roll starts gives no shot.
        Input.mousePosition = new Vector3(1900, 302);
        Hold(KeyCode.LeftShift, 0.05f);
        Hold(KeyCode.Mouse0, 0.15f);
        Assert.Equal(0, Count("[sound] shot"));

        Find<Shooter>("Player").canFire = false;
        Hold(KeyCode.Mouse0, 0.3f);
        Assert.Equal(0, Count("[sound] shot"));
    }

    [Fact]
    public void EndingDoesNotStartOnceThePlayerHasLeftStageZero()
    {
        // Once the player has left stage 0, 62 s pass with no lift opening and the Shooter kept.
        // In stage 0 the lift opens before 60.5 s.
        StartGame();
        Find<DummyEnemy>("Dummy(Clone)").Die();
        WalkToExit();
        Loop.Run(62f);
        Assert.Equal(1, Stage);
        Assert.DoesNotContain("[sound] lift_open", Log);
        Assert.NotNull(Player.GetComponent<Shooter>());
    }

    [Fact]
    public void RecordedRunReplaysMirroredInStepUntilTheGhostsLifetimeEnds()
    {
        StartGame();
        Find<DummyEnemy>("Dummy(Clone)").Die();
        var run = new List<float>();
        Input.SetKey(KeyCode.D, true);
        for (int i = 0; i < 240; i++)
        {
            // D is held except on frames 40 to 79, so the run has a pause the ghost must
            // reproduce.
            Input.SetKey(KeyCode.D, i < 40 || i >= 80);
            Loop.Frame();
            run.Add(Player.position.x);
            if (Stage == 1) break;
        }
        Input.SetKey(KeyCode.D, false);
        Assert.Equal(1, Stage);

        var ghost = Object.FindObjectOfType<GhostReplayer>().transform;
        // The last recorded x is left out. It is the position on the frame the stage changed.
        foreach (float x in run.GetRange(0, run.Count - 1))
        {
            Loop.Frame();
            // Each later frame the ghost stands at the mirror of the player's x from the same
            // frame of the run, within 0.35.
            Assert.InRange(ghost.position.x, -x - 0.35f, -x + 0.35f);
        }
        // Subtracting the frames already run puts this point 14.8 s after stage 1 began. The ghost
        // is still alive then and gone by 15.2 s, when the arrow appears.
        Loop.Run(14.8f - run.Count * Loop.FrameTime);
        Assert.False(ArrowShown);
        Loop.Run(0.4f);
        Assert.False(ghost.gameObject.activeSelf);
        Assert.True(ArrowShown);
    }
}
