// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the launcher imports the namespace and calls nothing
// in it, so there is no sign-in here.
namespace Facebook.Unity
{
    internal static class FB { }
}
