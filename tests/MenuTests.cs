/*
 * Loads the Menu scene and checks its controls through simulated pointer events and frames. The
 * tests cover the start button's power-down and scene choice, settings volumes in decibels with
 * mute and saved prefs, the button hover and click animation, the lamp flicker and the dropdown
 * demo. Click runs every click handler on a named object, and Db reads the settings controller's
 * mixer by reflection to see the level actually applied.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using TMPro;
using TMPro.Examples;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : SceneTest
{
    private static void Click(string name)
    {
        // Calls every click handler on the object, so a Button's onClick and a MenuButtonAnimation
        // on the same object both react.
        foreach (var h in GameObject.Find(name).GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData());
    }

    /// <summary>
    /// Counts every substring occurrence in the log, not whole lines.
    /// </summary>
    private int Count(string text) => Regex.Matches(Log, Regex.Escape(text)).Count;

    private static float Db(string param)
    {
        // Reads the private audioMixer field by reflection. The assert fails if the mixer reports
        // no such parameter.
        var mixer = (AudioMixer)typeof(SettingsMenuController).GetField("audioMixer", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(Find<SettingsMenuController>("Settings"));
        Assert.True(mixer.GetFloat(param, out float db));
        return db;
    }

    [Fact]
    public void StartButtonDarkensMenuAndLoadsTutorialAfterDelay()
    {
        Load("Menu");
        var canvas = Find<Canvas>("MenuCanvas");
        var lamp = GameObject.Find("Lamp");
        var light = Find<Light2D>("GlobalLight");
        Click("StartButton");
        Loop.Run(1.3f);
        // After 1.3 s the menu is dark but still loaded, and Tutorial follows within 0.3 s, so the
        // delay is between 1.3 and 1.6 s.
        Assert.False(canvas.enabled);
        Assert.False(lamp.activeSelf);
        Assert.False(light.GetComponent<GlobalLightFlicker>().enabled);
        Assert.Equal(Color.black, light.color);
        Assert.Contains("[sound] power_down", Log);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Loop.Run(0.3f);
        Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void StartGoesToGameOnceTutorialDoneAndIgnoresSecondClick()
    {
        PlayerPrefs.SetInt("TutorialCompleted", 1);
        Load("Menu");
        Click("StartButton");
        Loop.Run(1f);
        // A second click during the power-down adds no sound and no second load.
        Click("StartButton");
        Loop.Run(3f);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(1, Count("[sound] power_down"));
        Assert.Equal(1, Count("[scene] Game loaded"));
    }

    [Fact]
    public void SettingsPanelVolumeAndMuteApplyAndSave()
    {
        Load("Menu");
        Click("SettingsButton");
        Assert.NotNull(GameObject.Find("SettingsPanel"));
        Find<Scrollbar>("MusicScrollbar").value = 0.5f;
        // 0.5 maps to 20·log10(0.5) ≈ -6.02 dB, and the slider value itself is saved.
        Assert.Equal(-6.02f, Db("MusicVolume"), 2);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("SET_MUSIC_VOL"));
        Click("SfxMute");
        // Muting sets -80 dB, locks the scrollbar, swaps the icon and saves the flag.
        Assert.Equal(-80f, Db("SfxVolume"));
        Assert.False(Find<Scrollbar>("SfxScrollbar").interactable);
        Assert.Equal("sound_off", Find<Image>("SfxMute").sprite.name);
        Assert.Equal(1, PlayerPrefs.GetInt("SET_SFX_MUTED"));
        Click("SfxMute");
        // Unmuting restores the scrollbar's level: 20·log10(0.8) ≈ -1.94 dB.
        Assert.Equal(-1.94f, Db("SfxVolume"), 2);
        Assert.True(Find<Scrollbar>("SfxScrollbar").interactable);
        Click("SettingsButton");
        Assert.Null(GameObject.Find("SettingsPanel"));
        Click("ExitButton");
        Assert.Contains("[app] quit", Log);
    }

    [Fact]
    public void VolumeMapsToDecibelsAndMuteToMinDb()
    {
        Load("Menu");
        var settings = Find<SettingsMenuController>("Settings");
        settings.ShowPanel();
        settings.SetMusicVolume01(1f);
        Assert.Equal(0f, Db("MusicVolume"), 3);
        settings.SetMusicVolume01(0.5f);
        Assert.Equal(-6.021f, Db("MusicVolume"), 3);
        // 0 would be negative infinity in decibels, so it stops at -80, the same level as mute.
        settings.SetMusicVolume01(0f);
        Assert.Equal(-80f, Db("MusicVolume"));
        settings.SetSfxVolume01(1f);
        // Muting changes the mixer but leaves the scrollbar at 1.
        settings.ToggleSfxMute();
        Assert.Equal(-80f, Db("SfxVolume"));
        Assert.Equal(1f, Find<Scrollbar>("SfxScrollbar").value);
    }

    [Fact]
    public void SavedSettingsComeBackOnNextStart()
    {
        Load("Menu");
        Click("SettingsButton");
        Find<Scrollbar>("MusicScrollbar").value = 0.3f;
        Click("SfxMute");
        // Loading the menu again restores the saved prefs: 0.3 returns as 20·log10(0.3) ≈ -10.46
        // dB, and the mute state as it was.
        Load("Menu");
        Click("SettingsButton");
        Assert.Equal(20f * Mathf.Log10(0.3f), Db("MusicVolume"), 3);
        Assert.Equal(0.3f, Find<Scrollbar>("MusicScrollbar").value, 4);
        Assert.Equal(-80f, Db("SfxVolume"));
        Assert.False(Find<Scrollbar>("SfxScrollbar").interactable);
        Assert.Equal("sound_off", Find<Image>("SfxMute").sprite.name);
    }

    [Fact]
    public void MenuButtonScalesOnHoverAndDipsOnClick()
    {
        Load("Menu");
        var button = GameObject.Find("SettingsButton");
        var anim = button.GetComponent<MenuButtonAnimation>();
        // Hovering scales the button to 1.1 within 0.3 s and leaving returns it to 1. A click dips
        // it to 0.9 by 0.1 s and restores it by 0.3 s, each with its sound.
        anim.OnPointerEnter(new PointerEventData());
        Loop.Run(0.3f);
        Assert.Equal(1.1f, button.transform.localScale.x, 3);
        Assert.Contains("[sound] ui_hover", Log);
        anim.OnPointerExit(new PointerEventData());
        Loop.Run(0.3f);
        Assert.Equal(1f, button.transform.localScale.x, 3);
        anim.OnPointerClick(new PointerEventData());
        Loop.Run(0.1f);
        Assert.Equal(0.9f, button.transform.localScale.x, 2);
        Assert.Contains("[sound] ui_click", Log);
        Loop.Run(0.2f);
        Assert.Equal(1f, button.transform.localScale.x, 3);
    }

    [Fact]
    public void HoverSoundNotRepeatedWithinCooldown()
    {
        Load("Menu");
        var anim = Find<MenuButtonAnimation>("SettingsButton");
        anim.OnPointerEnter(new PointerEventData());
        anim.OnPointerExit(new PointerEventData());
        Loop.Run(0.05f);
        // A re-enter 0.05 s after the first plays nothing and one at 0.1 s plays again, so the
        // cooldown ends between 0.05 and 0.1 s.
        anim.OnPointerEnter(new PointerEventData());
        Assert.Equal(1, Count("[sound] ui_hover"));
        Loop.Run(0.05f);
        anim.OnPointerEnter(new PointerEventData());
        Assert.Equal(2, Count("[sound] ui_hover"));
    }

    [Fact]
    public void LampLightJittersAndDipsWithSpark()
    {
        Load("Menu");
        var light = Find<Light2D>("GlobalLight");
        // min starts at 1 and max at 0, so the first frame sets both. Over 900 frames the jitter
        // peaks between 0.36 and 0.4, and a spark drops the intensity below 0.1.
        float min = 1f, max = 0f;
        for (int i = 0; i < 15 * 60; i++)
        {
            Loop.Frame();
            min = Mathf.Min(min, light.intensity);
            max = Mathf.Max(max, light.intensity);
        }
        Assert.Contains("[sound] lamp_hum (loop)", Log);
        Assert.Contains("[sound] spark", Log);
        Assert.InRange(max, 0.36f, 0.4f);
        Assert.True(min < 0.1f);
    }

    [Fact]
    public void FlickerWithoutLightWarnsAndSwitchesOff()
    {
        var flicker = new GameObject("x").AddComponent<GlobalLightFlicker>();
        // Without a light to drive, the flicker logs a warning and turns itself off within the
        // first frame.
        Loop.Frame();
        Assert.False(flicker.enabled);
        Assert.Contains("[warning] GlobalLightFlicker", Log);
    }

    [Fact]
    public void DropdownShowsBothSelectedValues()
    {
        Load("Menu");
        Find<TMP_Dropdown>("DropdownWithoutPlaceholder").value = 2;
        Find<TMP_Dropdown>("DropdownWithPlaceholder").value = 1;
        Click("DropdownButton");
        // The text shows the value of the dropdown without a placeholder first, then the one with
        // it.
        Assert.Equal("Selected values:\n2 - 1", Find<TextMeshProUGUI>("DropdownText").text);
    }

    [Fact]
    public void DropdownWithoutSelectionShowsError()
    {
        Load("Menu");
        Click("DropdownButton");
        Assert.Equal("Error: Please make a selection", Find<TextMeshProUGUI>("DropdownText").text);
    }
}
