// Stand-in for the Unity engine's audio: AudioClip (a name and a length, made with AudioClip.Create) and
// AudioSource. Nothing is heard: every clip started is reported as Loop.Report("sound", clip name), and the
// source counts as playing until the clip's length has run out at its pitch, in real time.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f;
        float clipStart = -1f, oneShotsEnd = -1f;

        static float Now => Time.unscaledTime;
        float Seconds(AudioClip c) => c.length / Mathf.Abs(pitch);

        public bool isPlaying => clipStart >= 0f && Now < clipStart + Seconds(clip) || Now < oneShotsEnd;

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (clip == null) return;
            clipStart = Now;
            Loop.Report("sound", clip.name);
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            oneShotsEnd = Mathf.Max(oneShotsEnd, Now + Seconds(clip));
            Loop.Report("sound", clip.name);
        }

        public void Stop() => clipStart = oneShotsEnd = -1f;

        void OnDisable() => Stop();
    }
}
