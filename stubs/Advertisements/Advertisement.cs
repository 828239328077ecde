// Stand-in for Unity Ads (UnityEngine.Advertisements, legacy API): a device that shows the ad; it "plays" at once and
// answers Finished.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static bool s_initialized;

        public static void Initialize(string gameId, bool testMode)
        {
            Debug.Log("[Advertisement] Initialize: " + gameId + (testMode ? " (test mode)" : ""));
            s_initialized = true;
        }

        /// <summary>
        /// Ready as soon as Initialize was called. In Unity Ads, readiness waits until an ad has
        /// loaded.
        /// </summary>
        public static bool IsReady()
        {
            return s_initialized;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Debug.Log("[Advertisement] Show: " + placementId);
            if (showOptions != null && showOptions.resultCallback != null)
            {
                showOptions.resultCallback(s_initialized ? ShowResult.Finished : ShowResult.Failed);
            }
        }
    }
}
