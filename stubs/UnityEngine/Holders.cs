// Stand-in for the Unity engine (UnityEngine): sound, lights, animator and render holders that keep what
// the scripts set so it can be read back; each sound played and each animator trigger is printed.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = lengthSamples / (float)frequency };
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        private float playedAt;

        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float pitch = 1f;
        public float volume = 1f;
        public float spatialBlend;

        /// <summary>
        /// A clip that does not loop stops after its length in real time.
        /// </summary>
        public bool isPlaying => playing && clip && (loop || Time.unscaledTime < playedAt + clip.length);

        public void Play()
        {
            if (!clip) return;
            playing = true;
            playedAt = Time.unscaledTime;
            Debug.Log($"[sound] {clip.name}{(loop ? " (loop)" : "")}");
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f)
        {
            if (oneShot) Debug.Log($"[sound] {oneShot.name}");
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }

    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> names = new();
        private readonly Dictionary<int, float> parameters = new();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                names[h] = name;
                return h;
            }
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id)
        {
            parameters[id] = 1f;
            Debug.Log($"[anim] {name}: {names.GetValueOrDefault(id, id.ToString())}");
        }

        public void ResetTrigger(int id) => parameters[id] = 0f;
        public void SetBool(int id, bool value) => parameters[id] = value ? 1f : 0f;
        public void SetFloat(int id, float value) => parameters[id] = value;
        public float GetFloat(int id) => parameters.TryGetValue(id, out var v) ? v : 0f;
    }

    public class TrailRenderer : Component
    {
        public void Clear() { }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }

    public class Sprite : Object { }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>
    /// Keeps each exposed parameter the scripts set.
    /// </summary>
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new();

        public bool SetFloat(string name, float value)
        {
            if (!parameters.TryGetValue(name, out var old) || old != value) Debug.Log($"[mixer] {name} = {value:0.##} dB");
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }
}
