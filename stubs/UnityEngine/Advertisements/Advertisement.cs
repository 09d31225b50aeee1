// Stand-in for the Unity Ads service (UnityEngine.Advertisements): every placement is ready unless NoAdReady is set; Show reports
// Loop.Report("ad", placement) and answers ShowResult.Finished through the callback on the next frame.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static Advertisement() { Loop.OnReset += () => isShowing = NoAdReady = false; }

        /// <summary>No placement is ready, as with no ad to fill it (tests).</summary>
        public static bool NoAdReady;
        public static bool isShowing { get; private set; }
        public static bool IsReady(string placementId) => !NoAdReady;

        public static void Show(string placementId, ShowOptions showOptions)
        {
            isShowing = true;
            Loop.Report("ad", placementId);
            Loop.NextFrame(() =>
            {
                isShowing = false;
                showOptions?.resultCallback?.Invoke(ShowResult.Finished);
            });
        }
    }
}
