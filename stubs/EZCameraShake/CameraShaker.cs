// Stand-in for EZCameraShake: CameraShaker (on the camera) and CameraShakeInstance. A shake fades in, then out, and
// moves the camera's local position by smooth noise meanwhile; the offset is added to where the camera is, so
// it returns to rest when the shakes end.
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShakeInstance
    {
        public float Magnitude, Roughness;
        readonly float fadeIn, fadeOut, seed = UnityEngine.Random.Range(0f, 100f);
        float age, tick;

        public CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            Magnitude = magnitude; Roughness = roughness; fadeIn = fadeInTime; fadeOut = fadeOutTime;
        }
        internal bool Done => age >= fadeIn + fadeOut;

        // The offset, in units of the magnitude, for the next frame.
        internal Vector3 Step(float deltaTime)
        {
            age += deltaTime;
            tick += deltaTime * Roughness;
            float fade = age < fadeIn ? age / fadeIn : fadeOut > 0f ? 1f - (age - fadeIn) / fadeOut : 0f;
            return new Vector3(Noise(0), Noise(1), Noise(2)) * Magnitude * Mathf.Clamp01(fade);
        }
        float Noise(int axis) => 0.3f * Mathf.Sin(tick * 2.3f + seed + axis * 1.7f) + 0.2f * Mathf.Sin(tick * 5.1f + seed * 1.3f + axis * 4.1f);
    }

    public class CameraShaker : MonoBehaviour
    {
        public static CameraShaker Instance;
        public Vector3 DefaultPosInfluence = new Vector3(0.15f, 0.15f, 0.15f);
        List<CameraShakeInstance> shakes = new List<CameraShakeInstance>();
        Vector3 applied;

        void Awake() => Instance = this;

        public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            var shake = new CameraShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime);
            shakes.Add(shake);
            return shake;
        }

        void Update()
        {
            Vector3 offset = Vector3.zero;
            foreach (var s in shakes) offset += Vector3.Scale(s.Step(Time.deltaTime), DefaultPosInfluence);
            shakes.RemoveAll(s => s.Done);
            transform.localPosition += offset - applied;
            applied = offset;
        }
    }
}
