// Stand-in for the Unity engine's ParticleSystem: the main and shape modules write through to the system, the
// emission module's bursts are dropped; Play/Stop keep isPlaying (every system loops: it plays until stopped, then
// for its particles' lifetime). No particles are simulated.

namespace UnityEngine
{
    /// <summary>
    /// Main and shape modules keep only a reference to the system, so their properties read and
    /// write its fields and a module fetched earlier sees later changes. isPlaying compares
    /// Time.time with a deadline: Play sets it to infinity, and Stop either clears it or pulls it
    /// in to startLifetime's maximum from now.
    /// </summary>
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemShapeType { Sphere, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6 }
    public enum ParticleSystemMeshShapeType { Vertex, Edge, Triangle }

    public class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        MinMaxCurve mainStartSize = 1f, mainStartLifetime = 5f;
        float shapeRadius = 1f;
        ParticleSystemShapeType shapeShapeType = ParticleSystemShapeType.Cone;
        ParticleSystemMeshShapeType shapeMeshShapeType;
        Mesh shapeMesh;
        Vector3 shapeScale = Vector3.one;
        float playingUntil = -1f;

        public bool isPlaying => Time.time < playingUntil;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule();
        public ShapeModule shape => new ShapeModule(this);

        public void Play(bool withChildren = true)
        {
            foreach (var ps in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
                ps.playingUntil = float.PositiveInfinity;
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
            public Burst(float time, MinMaxCurve count) { }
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
            public void SetBurst(int index, Burst burst) { }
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
