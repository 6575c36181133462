using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty world, fresh player prefs of its own and the example's scenes.
/// </summary>
public abstract class SceneTest : IDisposable
{
    private readonly StringWriter log = new();
    private readonly TextWriter console = Console.Out;

    protected SceneTest()
    {
        Console.SetOut(log);
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N") + ".prefs");
        Loop.Reset();
        UnityEngine.Random.InitState(7);
        Scenes.Register();
    }

    /// <summary>
    /// What the game printed so far: sounds, texts, saved prefs, scene loads.
    /// </summary>
    protected string Log => log.ToString();

    protected static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Loop.Frame();
    }

    protected static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();

    public void Dispose()
    {
        Loop.Reset();
        PlayerPrefs.DeleteAll();
        Console.SetOut(console);
    }
}
