/*
 * Lets the player set and mute music and sound-effect volume with scrollbars and buttons, drives
 * exposed AudioMixer parameters, and keeps the choices in PlayerPrefs. Awake wires the UI
 * listeners, loads saved values and applies them. Each listener updates a field, calls the
 * matching Apply method and saves. The Apply methods turn the 0..1 value into decibels, send it to
 * the mixer, resync the scrollbar without firing its event, and swap the mute sprite. Public
 * methods offer the same changes to other scripts, along with showing, hiding or toggling the
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class SettingsMenuController : MonoBehaviour
{
    [Header("Panel")]
    [SerializeField] GameObject settingsPanel;
    [SerializeField] Button settingsButton;          

    [Header("Audio Mixer")]
    [SerializeField] AudioMixer audioMixer;         
    [SerializeField] string musicParam = "MusicVolume";
    [SerializeField] string sfxParam = "SfxVolume";
    /// <summary>
    /// Decibel level used for mute and for volumes at or near zero.
    /// </summary>
    [SerializeField] float minDb = -80f;

    [Header("Sliders (Scrollbars)")]
    [SerializeField] Scrollbar musicScrollbar;      
    [SerializeField] Scrollbar sfxScrollbar;

    [Header("Mute Buttons")]
    [SerializeField] Button musicToggleBtn;
    [SerializeField] Button sfxToggleBtn;
    [SerializeField] Image musicToggleImage;        
    [SerializeField] Image sfxToggleImage;
    [SerializeField] Sprite spriteOn;                
    [SerializeField] Sprite spriteOff;

    /// <summary>
    /// Renaming these keys means earlier saved settings are no longer found and the defaults apply.
    /// </summary>
    private const string KEY_MUSIC_VOL = "SET_MUSIC_VOL";
    private const string KEY_SFX_VOL = "SET_SFX_VOL";
    private const string KEY_MUSIC_MUTED = "SET_MUSIC_MUTED";
    private const string KEY_SFX_MUTED = "SET_SFX_MUTED";

    // aktuální hodnoty (0..1)
    private float musicVol01 = 0.8f;
    private float sfxVol01 = 0.8f;
    private bool musicMuted = false;
    private bool sfxMuted = false;

    void Awake()
    {
        // Falls back to the Image on the button itself when no separate image is assigned.
        if (!musicToggleImage && musicToggleBtn)
            musicToggleImage = musicToggleBtn.GetComponent<Image>();
        if (!sfxToggleImage && sfxToggleBtn)
            sfxToggleImage = sfxToggleBtn.GetComponent<Image>();

        if (settingsButton)
            settingsButton.onClick.AddListener(TogglePanel);

        if (musicScrollbar)
            musicScrollbar.onValueChanged.AddListener((float v) => { musicVol01 = v; ApplyMusic(); Save(); });

        if (sfxScrollbar)
            sfxScrollbar.onValueChanged.AddListener((float v) => { sfxVol01 = v; ApplySfx(); Save(); });

        if (musicToggleBtn)
            musicToggleBtn.onClick.AddListener(() => { musicMuted = !musicMuted; ApplyMusic(); Save(); });

        if (sfxToggleBtn)
            sfxToggleBtn.onClick.AddListener(() => { sfxMuted = !sfxMuted; ApplySfx(); Save(); });

        // Load runs after the listeners are attached. ApplyAll then sets the scrollbars through
        // SetValueWithoutNotify, so they do not call back and save again.
        Load();
        ApplyAll();
    }

    void Start()
    {
        // Applies again in Start, after all Awake calls in the scene have run.
        ApplyAll();
    }

    public void TogglePanel()
    {
        if (!settingsPanel) return;
        settingsPanel.SetActive(!settingsPanel.activeSelf);
    }

    void ApplyMusic()
    {
        // Without a mixer nothing is applied, including the scrollbar and sprite updates.
        if (!audioMixer) return;

        // Mute sends minDb but keeps musicVol01, so unmuting brings back the previous level.
        float db = musicMuted ? minDb : Volume01ToDb(musicVol01);
        audioMixer.SetFloat(musicParam, db);

        if (musicScrollbar)
        {
            musicScrollbar.SetValueWithoutNotify(musicVol01);
            // The scrollbar is locked while its channel is muted.
            musicScrollbar.interactable = !musicMuted;
        }

        UpdateMuteVisual(musicToggleImage, musicMuted);
    }

    void ApplySfx()
    {
        if (!audioMixer) return;

        float db = sfxMuted ? minDb : Volume01ToDb(sfxVol01);
        audioMixer.SetFloat(sfxParam, db);

        if (sfxScrollbar)
        {
            sfxScrollbar.SetValueWithoutNotify(sfxVol01);
            sfxScrollbar.interactable = !sfxMuted;
        }

        UpdateMuteVisual(sfxToggleImage, sfxMuted);
    }

    void ApplyAll()
    {
        ApplyMusic();
        ApplySfx();
    }

    float Volume01ToDb(float v01)
    {
        // Values at or below 0.0001 map to minDb, which avoids Log10(0). Otherwise 20·log10
        // converts amplitude to decibels: 1 gives 0 dB, 0.8 about -1.94 dB, 0.5 about -6.02 dB.
        if (v01 <= 0.0001f) return minDb;
        return Mathf.Log10(Mathf.Clamp01(v01)) * 20f;
    }

    void UpdateMuteVisual(Image img, bool muted)
    {
        if (!img) return;
        // Sprites change only when both are assigned; a muted channel shows spriteOff.
        if (spriteOn && spriteOff)
            img.sprite = muted ? spriteOff : spriteOn;
    }

    void Save()
    {
        PlayerPrefs.SetFloat(KEY_MUSIC_VOL, musicVol01);
        PlayerPrefs.SetFloat(KEY_SFX_VOL, sfxVol01);
        PlayerPrefs.SetInt(KEY_MUSIC_MUTED, musicMuted ? 1 : 0);
        PlayerPrefs.SetInt(KEY_SFX_MUTED, sfxMuted ? 1 : 0);
        // Writes all four keys on every change and flushes them to disk at once.
        PlayerPrefs.Save();
    }

    void Load()
    {
        // Missing keys default to 0.8 volume and unmuted; stored volumes are clamped to 0..1.
        musicVol01 = Mathf.Clamp01(PlayerPrefs.GetFloat(KEY_MUSIC_VOL, 0.8f));
        sfxVol01 = Mathf.Clamp01(PlayerPrefs.GetFloat(KEY_SFX_VOL, 0.8f));
        // Only a stored 1 counts as muted.
        musicMuted = PlayerPrefs.GetInt(KEY_MUSIC_MUTED, 0) == 1;
        sfxMuted = PlayerPrefs.GetInt(KEY_SFX_MUTED, 0) == 1;
    }

    public void ExitGame()
    {
        // Application.Quit has no effect inside the Editor.
        Application.Quit();
    }

    public void ShowPanel()
    {
        if (settingsPanel) settingsPanel.SetActive(true);
    }
    public void HidePanel()
    {
        if (settingsPanel) settingsPanel.SetActive(false);
    }

    // Tyhle 4 jsou pro případ, že si chceš connect přes vlastní skripty
    public void SetMusicVolume01(float v)
    {
        // Input is clamped, so 1.5 becomes 1 and -0.2 becomes 0.
        musicVol01 = Mathf.Clamp01(v);
        ApplyMusic();
        Save();
    }
    public void SetSfxVolume01(float v)
    {
        sfxVol01 = Mathf.Clamp01(v);
        ApplySfx();
        Save();
    }
    public void ToggleMusicMute()
    {
        musicMuted = !musicMuted;
        ApplyMusic();
        Save();
    }
    public void ToggleSfxMute()
    {
        sfxMuted = !sfxMuted;
        ApplySfx();
        Save();
    }
}
