namespace Host
{
    /// <summary>The scene builders, one for each scene name the game loads.</summary>
    public static partial class Scenes
    {
        public static void Register()
        {
            RegisterFlow();
            RegisterWorld();
        }
    }
}
