// The start: does the engine's part for the game's scripts. It registers the scenes, reads one command
// a line from standard input and runs the frame loop between them, printing what happens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    private const string Usage =
        "commands: load SCENE | hold KEY | release KEY (A, D, Space, LeftShift, Escape, Mouse0) | mouse X Y | " +
        "enter NAME | exit NAME | click NAME | set NAME VALUE (scrollbar or dropdown) | wait SECONDS";

    private static bool quit;
    private static HashSet<GameObject> alive = new();

    /// <summary>
    /// The optional argument names the player prefs file.
    /// </summary>
    public static int Main(string[] args)
    {
        if (args.Length > 0) PlayerPrefs.path = args[0];
        Scenes.Register();
        Application.quitting += () => quit = true;
        SceneManager.sceneLoaded += (scene, mode) => alive.Clear();

        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            try { Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("[error] " + e.Message + "; " + Usage);
            }
        }
        return 0;
    }

    private static void Command(string[] w)
    {
        var ev = new PointerEventData();
        switch (w[0])
        {
            case "load": SceneManager.LoadScene(w[1]); Wait(Loop.FrameTime); break;
            case "hold": Input.SetKey(Enum.Parse<KeyCode>(w[1]), true); break;
            case "release": Input.SetKey(Enum.Parse<KeyCode>(w[1]), false); break;
            case "mouse": Input.mousePosition = new Vector3(Number(w[1]), Number(w[2])); break;
            case "enter": foreach (var h in Handlers<IPointerEnterHandler>(w[1])) h.OnPointerEnter(ev); break;
            case "exit": foreach (var h in Handlers<IPointerExitHandler>(w[1])) h.OnPointerExit(ev); break;
            case "click": foreach (var h in Handlers<IPointerClickHandler>(w[1])) h.OnPointerClick(ev); break;
            case "set": SetValue(Find(w[1]), w[2]); break;
            case "wait": Wait(Number(w[1])); break;
            default: throw new ArgumentException("unknown command " + w[0]);
        }
    }

    /// <summary>
    /// Runs the loop frame by frame, reporting each killable that falls.
    /// </summary>
    private static void Wait(float seconds)
    {
        for (float t = 0f; t < seconds - 1e-4f && !quit; t += Loop.FrameTime)
        {
            Loop.Frame();
            var now = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>(false).Where(m => m is IKillable).Select(m => m.gameObject).ToHashSet();
            foreach (var go in alive.Where(g => !now.Contains(g)))
                Console.WriteLine(go ? $"[death] {go.name}" : $"[gone] {go.name}");
            alive = now;
        }
    }

    private static void SetValue(GameObject go, string value)
    {
        var scrollbar = go.GetComponent<Scrollbar>();
        var dropdown = go.GetComponent<TMP_Dropdown>();
        if (scrollbar && !scrollbar.interactable) Console.WriteLine($"[ui] {go.name} is locked");
        else if (scrollbar) scrollbar.value = Number(value);
        else if (dropdown) dropdown.value = int.Parse(value, CultureInfo.InvariantCulture);
        else throw new ArgumentException(go.name + " is neither a scrollbar nor a dropdown");
    }

    private static IEnumerable<T> Handlers<T>(string name) => Find(name).GetComponents<T>();

    private static GameObject Find(string name) =>
        GameObject.Find(name) ?? throw new ArgumentException("no active object named " + name);

    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}
