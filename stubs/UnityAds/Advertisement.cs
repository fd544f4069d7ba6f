// Stand-in for Unity Ads (UnityEngine.Advertisements): this console is no ad platform, so no ad is
// supported, ready, shown or rewarded. Only a test's own call can make it ready and pick the result.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished,
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        internal static bool Ready;
        internal static ShowResult Result;

        public static bool isSupported => false;

        public static void Initialize(string gameId, bool testMode)
        {
        }

        public static bool IsReady() => Ready;

        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (Ready)
            {
                showOptions.resultCallback?.Invoke(Result);
            }
        }
    }
}
