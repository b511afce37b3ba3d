// Stand-in for the game engine's audio: silent sources and clips that keep time, and a mixer that keeps values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>A silent placeholder clip of the given length in samples.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = frequency > 0 ? lengthSamples / (float)frequency : 0f };
    }

    public class AudioSource : Behaviour
    {
        private float playStartedAt = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        /// <summary>Playing from Play until the clip's length has passed, or for as long as it loops.</summary>
        public bool isPlaying
            => playStartedAt >= 0f && clip != null && isActiveAndEnabled
               && (loop || Time.time - playStartedAt < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));

        public void Play()
        {
            playStartedAt = Time.time;
            Played.Add(clip);
        }

        public void Stop() => playStartedAt = -1f;

        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) => Played.Add(oneShot);

        /// <summary>Every clip started on any source, newest last, for the host to report.</summary>
        public static readonly List<AudioClip> Played = new List<AudioClip>();
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
