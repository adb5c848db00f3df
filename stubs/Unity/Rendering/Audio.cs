// Stand-in for Unity's audio (UnityEngine): clips that read their samples through the callback
// they are created with, and sources that keep clip, volume and pitch, play, loop and stop as
// the frames pass. Nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);

        private float[] _samples;

        private AudioClip() { }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            Create(name, lengthSamples, channels, frequency, stream, null);

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            var clip = new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
            clip._samples = new float[lengthSamples * channels];
            // Ignores stream: the callback fills the whole buffer once, when the clip is created.
            // In Unity a streamed clip calls it again and again during playback to make the data
            // on the fly.
            pcmreadercallback?.Invoke(clip._samples);
            return clip;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            // Unlike Unity, offsetSamples is used as a raw index into the interleaved buffer.
            // Unity counts it in per-channel sample frames, so the two differ for clips with more
            // than one channel.
            for (int i = 0; i < data.Length; i++) data[i] = _samples[(offsetSamples + i) % _samples.Length];
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private static readonly List<AudioSource> Playing = new List<AudioSource>();
        private static bool _hooked;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake;
        public float spatialBlend;
        public float maxDistance = 500f;
        public float time;
        private bool _playing;

        public bool isPlaying => _playing;

        // The clips played over this source with PlayOneShot, for anyone who listens.
        public List<AudioClip> OneShots { get; } = new List<AudioClip>();

        public void Play()
        {
            if (!_hooked)
            {
                _hooked = true;
                PlayerLoop.EngineUpdate += Advance;
            }
            time = 0f;
            _playing = clip != null;
            if (_playing && !Playing.Contains(this)) Playing.Add(this);
        }

        public void Stop() => _playing = false;

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            // Only records the clip: volumeScale is ignored and nothing plays. In Unity the clip
            // is heard over the source.
            if (clip != null) OneShots.Add(clip);
        }

        private static void Advance(float dt)
        {
            foreach (AudioSource source in Playing.ToArray())
            {
                if (source.m_destroyed || !source._playing || source.clip == null || !source.isActiveAndEnabled)
                {
                    if (source.m_destroyed || !source._playing) Playing.Remove(source);
                    continue;
                }
                source.time += dt * source.pitch;
                if (source.time < source.clip.length) continue;
                if (source.loop) source.time %= Mathf.Max(0.001f, source.clip.length);
                else
                {
                    source._playing = false;
                    source.time = 0f;
                    Playing.Remove(source);
                }
            }
        }
    }
}
