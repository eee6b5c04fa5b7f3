// Stand-in for Unity audio: clips hold real samples (SetData/GetData); sources keep their settings
// and track play state against Time, and play nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }
    public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }
    public enum AudioSourceCurveType { CustomRolloff = 0, SpatialBlend = 1, ReverbZoneMix = 2, Spread = 3 }

    public sealed class AudioClip : Object
    {
        float[] m_Data = new float[0];
        AudioClip() { }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public bool isReadyToPlay => true;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
        public bool preloadAudioData => true;
        public bool loadInBackground => false;
        public bool ambisonic => false;
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => Create(name, lengthSamples, channels, frequency, stream, null, null);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) => Create(name, lengthSamples, channels, frequency, stream, pcmreadercallback, null);
        /// <summary>
        /// Unlike Unity, the stream flag is ignored and the set-position callback is never called;
        /// the reader callback, if given, is called once with the whole interleaved buffer of
        /// lengthSamples times channels values.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback)
        {
            if (name == null) throw new NullReferenceException();
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
            var c = new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_Data = new float[lengthSamples * channels] };
            if (pcmreadercallback != null) pcmreadercallback(c.m_Data);
            return c;
        }
        /// <summary>Writes interleaved samples starting at sample frame <paramref name="offsetSamples"/>.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) m_Data[(start + i) % m_Data.Length] = data[i];
            return true;
        }
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || m_Data.Length == 0) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length; i++) data[i] = m_Data[(start + i) % m_Data.Length];
            return true;
        }
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
        internal override Object CloneSelf() { var c = (AudioClip)base.CloneSelf(); c.m_Data = (float[])m_Data.Clone(); return c; }
    }

    public sealed class AudioMixerGroup : Object { }

    public class AudioSource : Behaviour
    {
        float m_StartedAt = -1f; bool m_Paused; float m_PausedAt;
        /// <summary>Stand-in: every clip this source was asked to play (Play or PlayOneShot), oldest first.</summary>
        public readonly List<(AudioClip clip, float volume, float time)> Played = new List<(AudioClip, float, float)>();
        public AudioClip clip { get; set; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        float m_Volume = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float spread { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float panStereo { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public bool bypassEffects { get; set; }
        public bool bypassListenerEffects { get; set; }
        public bool bypassReverbZones { get; set; }
        public bool ignoreListenerVolume { get; set; }
        public bool ignoreListenerPause { get; set; }
        public bool spatialize { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }
        readonly Dictionary<AudioSourceCurveType, AnimationCurve> m_Curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => m_Curves[type] = curve;
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => m_Curves.TryGetValue(type, out var c) ? c : new AnimationCurve();

        public bool isPlaying
        {
            get
            {
                if (m_StartedAt < 0f || m_Paused || clip == null || !isActiveAndEnabled) return false;
                if (loop) return true;
                // Playback is only simulated from Time.time: with pitch 2 and a 3-second clip,
                // isPlaying turns false 1.5 seconds after Play, and no sound is output as it would
                // be in Unity.
                return (Time.time - m_StartedAt) * Math.Abs(pitch) < clip.length;
            }
        }
        public float time
        {
            get { if (m_StartedAt < 0f || clip == null || clip.length <= 0f) return 0f; float t = ((m_Paused ? m_PausedAt : Time.time) - m_StartedAt) * Math.Abs(pitch); return loop ? t % clip.length : Math.Min(t, clip.length); }
            set { m_StartedAt = Time.time - value / Math.Max(1e-6f, Math.Abs(pitch)); }
        }
        public int timeSamples { get => clip == null ? 0 : (int)(time * clip.frequency); set { if (clip != null) time = (float)value / clip.frequency; } }
        public void Play() { if (clip == null) return; m_StartedAt = Time.time; m_Paused = false; Played.Add((clip, volume, Time.time)); }
        /// <summary>
        /// The delay argument is ignored and play starts at once, where Unity waits that many
        /// samples first.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) { if (clip == null) return; m_StartedAt = Time.time + delay; m_Paused = false; Played.Add((clip, volume, Time.time + delay)); }
        public void PlayScheduled(double time) => PlayDelayed((float)Math.Max(0, time - AudioSettings.dspTime));
        /// <summary>
        /// Does nothing here, so a scheduled source runs on to the clip's end instead of stopping
        /// at the given time as in Unity.
        /// </summary>
        public void SetScheduledEndTime(double time) { }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip == null) return; Played.Add((clip, volume * volumeScale, Time.time)); }
        public void Stop() { m_StartedAt = -1f; m_Paused = false; }
        public void Stop(bool stopOneShots) => Stop();
        public void Pause() { if (m_StartedAt >= 0f && !m_Paused) { m_Paused = true; m_PausedAt = Time.time; } }
        public void UnPause() { if (m_Paused) { m_StartedAt += Time.time - m_PausedAt; m_Paused = false; } }
        /// <summary>
        /// Both arrays are always cleared to zeros here, where Unity fills them from the sound
        /// being played.
        /// </summary>
        public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }

        /// <summary>Stand-in: every PlayClipAtPoint call, oldest first.</summary>
        public static readonly List<(AudioClip clip, Vector3 position, float volume)> PlayedAtPoint = new List<(AudioClip, Vector3, float)>();
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            PlayedAtPoint.Add((clip, position, volume));
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var s = go.AddComponent<AudioSource>();
            s.clip = clip; s.spatialBlend = 1f; s.volume = volume; s.Play();
            Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }
    }
    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

    public class AudioListener : Behaviour { public static float volume { get; set; } = 1f; public static bool pause { get; set; } }
    public class AudioLowPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000f; public float lowpassResonanceQ { get; set; } = 1f; public AnimationCurve customCutoffCurve { get; set; } }
    public class AudioHighPassFilter : Behaviour { public float cutoffFrequency { get; set; } = 5000f; public float highpassResonanceQ { get; set; } = 1f; }
    public class AudioReverbFilter : Behaviour { public float decayTime { get; set; } = 1f; public float room { get; set; } }
    public class AudioEchoFilter : Behaviour { public float delay { get; set; } = 500f; public float decayRatio { get; set; } = 0.5f; public float wetMix { get; set; } = 1f; public float dryMix { get; set; } = 1f; }
    public class AudioDistortionFilter : Behaviour { public float distortionLevel { get; set; } = 0.5f; }
    public class AudioChorusFilter : Behaviour { }
    public class AudioReverbZone : Behaviour { public float minDistance { get; set; } = 10f; public float maxDistance { get; set; } = 15f; }

    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6 }
    public static class AudioSettings
    {
        public static int outputSampleRate { get; set; } = 48000;
        public static AudioSpeakerMode speakerMode { get; set; } = AudioSpeakerMode.Stereo;
        /// <summary>
        /// Follows Time.unscaledTime here instead of the audio system's own clock as in Unity;
        /// PlayScheduled turns it into a delay counted from now.
        /// </summary>
        public static double dspTime => Time.unscaledTime;
    }
}
