// Placeholder: replaced by the physics stand-in.
namespace UnityEngine
{
    public static partial class Physics
    {
        public static void Simulate(float step) { }
    }
}
