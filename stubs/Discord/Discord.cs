// Stand-in for the Discord game SDK binding (not served by any registry), compiled into
// ModInstallerData2 beside its Activity.cs. Plain stand-in: no presence service
// is contacted, and every callback answers NotRunning.
using System;

namespace Discord
{
    public enum CreateFlags
    {
        NoRequireDiscord = 1
    }

    public enum LogLevel
    {
        Error = 1,
        Warn,
        Info,
        Debug
    }

    public enum Result
    {
        NotRunning = 4
    }

    public enum ActivityType
    {
        Playing
    }

    public struct ActivityTimestamps
    {
        public long Start;
    }

    public struct ActivityAssets
    {
        public string LargeImage;
        public string LargeText;
    }

    public struct ActivityParty
    {
    }

    public struct ActivitySecrets
    {
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);

        /// <summary>
        /// Answers NotRunning at once, inside this call, whereas the real SDK calls back later from
        /// RunCallbacks.
        /// </summary>
        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            callback(Result.NotRunning);
        }
    }

    public class Discord : IDisposable
    {
        public delegate void SetLogHookHandler(LogLevel level, string message);

        private readonly ActivityManager activityManager = new ActivityManager();

        public Discord(long clientId, ulong flags)
        {
        }

        /// <summary>
        /// Calls the hook once, straight away, and ignores minLevel.
        /// </summary>
        public void SetLogHook(LogLevel minLevel, SetLogHookHandler callback)
        {
            callback(LogLevel.Info, "stand-in game SDK: no presence service is contacted");
        }

        public ActivityManager GetActivityManager()
        {
            return activityManager;
        }

        public void RunCallbacks()
        {
        }

        public void Dispose()
        {
        }
    }
}
