// Stand-in for the Unity engine's ParticleSystem: the modules the code sets (main, emission, shape) write through
// to the system; Play/Stop keep isPlaying (a system plays for its duration and its particles' lifetime, or until
// stopped when looping). No particles are simulated.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemShapeType { Sphere, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6 }
    public enum ParticleSystemMeshShapeType { Vertex, Edge, Triangle }

    public class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        float mainDuration = 5f;
        bool mainLoop = true;
        MinMaxCurve mainStartSize = 1f, mainStartLifetime = 5f;
        readonly List<Burst> bursts = new List<Burst>();
        float shapeRadius = 1f;
        ParticleSystemShapeType shapeShapeType = ParticleSystemShapeType.Cone;
        ParticleSystemMeshShapeType shapeMeshShapeType;
        Mesh shapeMesh;
        Vector3 shapeScale = Vector3.one;
        float playingUntil = -1f;

        public bool isPlaying => Time.time < playingUntil;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public void Play(bool withChildren = true)
        {
            foreach (var ps in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
                ps.playingUntil = ps.mainLoop ? float.PositiveInfinity : Time.time + ps.mainDuration + ps.mainStartLifetime.constantMax;
        }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
                ps.playingUntil = stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear ? -1f
                    : Mathf.Min(ps.playingUntil, Time.time + ps.mainStartLifetime.constantMax);
        }

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public float constant { get => constantMax; set => constantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct Burst
        {
            public float time;
            public MinMaxCurve count;
            public Burst(float time, MinMaxCurve count) { this.time = time; this.count = count; }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve startSize { get => ps.mainStartSize; set => ps.mainStartSize = value; }
            public MinMaxCurve startLifetime { get => ps.mainStartLifetime; set => ps.mainStartLifetime = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public void SetBurst(int index, Burst burst)
            {
                while (ps.bursts.Count <= index) ps.bursts.Add(default);
                ps.bursts[index] = burst;
            }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public float radius { get => ps.shapeRadius; set => ps.shapeRadius = value; }
            public ParticleSystemShapeType shapeType { get => ps.shapeShapeType; set => ps.shapeShapeType = value; }
            public ParticleSystemMeshShapeType meshShapeType { get => ps.shapeMeshShapeType; set => ps.shapeMeshShapeType = value; }
            public Mesh mesh { get => ps.shapeMesh; set => ps.shapeMesh = value; }
            public Vector3 scale { get => ps.shapeScale; set => ps.shapeScale = value; }
        }
    }
}
