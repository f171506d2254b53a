// Stand-in for the Discord game SDK binding (not served by any registry), compiled into
// ModInstallerData2 beside the first commit's Activity.cs. Plain stand-in: no presence service
// is contacted; activities are kept and every callback answers NotRunning.
using System;

namespace Discord
{
    public enum CreateFlags
    {
        Default = 0,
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
        Ok = 0,
        NotRunning = 4
    }

    public enum ActivityType
    {
        Playing,
        Streaming,
        Listening,
        Watching
    }

    public struct ActivityTimestamps
    {
        public long Start;
        public long End;
    }

    public struct ActivityAssets
    {
        public string LargeImage;
        public string LargeText;
        public string SmallImage;
        public string SmallText;
    }

    public struct PartySize
    {
        public int CurrentSize;
        public int MaxSize;
    }

    public struct ActivityParty
    {
        public string Id;
        public PartySize Size;
    }

    public struct ActivitySecrets
    {
        public string Match;
        public string Join;
        public string Spectate;
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);

        /// <summary>The last activity handed in.</summary>
        public Activity Current { get; private set; }

        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            Current = activity;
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
