// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the SDK initialises, and sign-in reports failure on
// the next frame, as there is no Facebook service here.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result);

    public class AccessToken { public string TokenString, UserId; }

    public interface ILoginResult { string Error { get; } bool Cancelled { get; } AccessToken AccessToken { get; } }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => false;

        public static void Init(InitDelegate onInitComplete = null) => Loop.NextFrame(() => { IsInitialized = true; onInitComplete?.Invoke(); });

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) =>
            Loop.NextFrame(() => callback?.Invoke(new Failed()));

        class Failed : ILoginResult
        {
            public string Error => "Facebook sign-in is not available";
            public bool Cancelled => false;
            public AccessToken AccessToken => null;
        }
    }
}
