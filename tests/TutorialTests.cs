/*
 * Drives the Tutorial scene with simulated keys, mouse and frame steps, then checks UI, log and
 * scene state. Each test loads the scene and advances time with Loop.Run or Loop.Frame while
 * Input.SetKey holds or releases keys. Hint reads the current hint label, which lets WalkUntil
 * stop at each stage. Log and PlayerPrefs show side effects such as sounds and saved completion.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TutorialTests : SceneTest
{
    private static string Hint => Find<TextMeshProUGUI>("HintText").text;

    private static void Hold(KeyCode key, float seconds)
    {
        Input.SetKey(key, true);
        Loop.Run(seconds);
        Input.SetKey(key, false);
        // The extra 0.2 s after release lets the release take effect before the next step starts.
        Loop.Run(0.2f);
    }

    /// <summary>
    /// Walks right until the given hint shows (at most 4 s), then stops.
    /// </summary>
    private static void WalkUntil(string hint)
    {
        Input.SetKey(KeyCode.D, true);
        // The loop ends as soon as the hint matches, so D is released right at the stage trigger;
        // the assert fails if 240 frames pass without a match.
        for (int i = 0; i < 240 && Hint != hint; i++) Loop.Frame();
        Input.SetKey(KeyCode.D, false);
        Assert.Equal(hint, Hint);
    }

    [Fact]
    public void IntroPlaysBothFramesThenStartsGameplay()
    {
        Load("Tutorial");
        var groups = Object.FindObjectsOfType<CanvasGroup>(true);
        var frame2 = groups.First(g => g.name == "Frame2");
        var gameplay = Object.FindObjectsOfType<Transform>(true).First(t => t.name == "IntroGameplay").gameObject;
        bool done = false;
        Find<IntroDoTween>("Intro").OnIntroComplete += () => done = true;
        // Checkpoints: at 1 s frame 1 shows and frame 2 is inactive; at 3 s frame 2 is shown; at 6
        // s gameplay is active and the movement hint appears.
        Loop.Run(1f);
        Assert.Equal(1f, groups.First(g => g.name == "Frame1").alpha);
        Assert.Contains("[text] IntroText1: [story frame 1", Log);
        Assert.Contains("[sound] intro_step1", Log);
        Assert.False(frame2.gameObject.activeSelf);
        Loop.Run(2f);
        Assert.True(frame2.gameObject.activeSelf);
        Assert.Equal(1f, frame2.alpha);
        Assert.Contains("[text] IntroText2: [story frame 2", Log);
        Assert.Contains("[sound] intro_step2", Log);
        Assert.False(gameplay.activeSelf);
        Loop.Run(3f);
        Assert.False(frame2.gameObject.activeSelf);
        Assert.True(gameplay.activeSelf);
        Assert.True(done);
        Assert.Equal("A / D — Двигаться", Hint);
    }

    [Fact]
    public void TutorialStagesUnlockAbilitiesAndLoadGame()
    {
        Load("Tutorial");
        // Six seconds covers the whole intro, so gameplay and the first hint are active before any
        // input.
        Loop.Run(6f);
        var player = GameObject.Find("Player").transform;
        WalkUntil("Пробел — Прыжок");
        Assert.True(player.position.x < -7.5f);
        Input.SetKey(KeyCode.D, true);
        Loop.Run(0.7f);
        Hold(KeyCode.Space, 0.1f);
        WalkUntil("Shift — Перекат");
        Input.mousePosition = new Vector3(1900, 302);
        Hold(KeyCode.LeftShift, 0.05f);
        Assert.True(player.position.x > -6f);
        WalkUntil("ЛКМ — Стрелять");
        Hold(KeyCode.Mouse0, 0.3f);
        Assert.Null(GameObject.Find("Target"));
        WalkUntil("Слышишь? Это близко… Нужно торопиться!");
        Assert.Contains("[sound] explosion", Log);
        Assert.Equal(1, PlayerPrefs.GetInt("TutorialCompleted"));
        // Completion is saved at once, but the scene changes to Game only between 1.1 s and 1.3 s
        // later.
        Loop.Run(1.1f);
        Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
        Loop.Run(0.2f);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void JumpAndShootingLockedUntilTheirStage()
    {
        Load("Tutorial");
        Loop.Run(6f);
        var player = GameObject.Find("Player").transform;
        Input.mousePosition = new Vector3(1900, 302);
        // Mouse0 stays held for the rest of the test, so no shot sound must be logged at any
        // point, while Space lifts the body only after its hint appears.
        Input.SetKey(KeyCode.Mouse0, true);
        Hold(KeyCode.Space, 0.1f);
        Assert.Equal(Scenes.BodyY, player.position.y, 1);
        WalkUntil("Пробел — Прыжок");
        Input.SetKey(KeyCode.Space, true);
        Loop.Run(0.2f);
        Assert.True(player.position.y > Scenes.BodyY + 1f);
        Assert.DoesNotContain("[sound] shot", Log);
    }
}
