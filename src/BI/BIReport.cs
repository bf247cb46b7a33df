namespace BI
{
    using System.Collections.Generic;

    // The analytics report model. BILog writes it with LitJson, so the public field names below are
    // the names on the wire (enums as their numbers), and "paramsReplaceXXX" is renamed to "params"
    // in the JSON text.

    /// <summary>
    /// The fields every report carries; BILog fills them before sending.
    /// </summary>
    public class ReportEventBase
    {
        public long client_timestamp;
        public string time_zone;
        public CommonPackage common_package;
        public long client_increment_id;
    }

    public class ReportEvent_Show : ReportEventBase
    {
        public string event_id;
        public EventPackage_Show event_package;
    }

    public class ReportEvent_Task : ReportEventBase
    {
        public string event_id;
        public EventPackage_Task event_package;
    }

    public class ReportStat_LaunchEvent : ReportEventBase
    {
        public StatPackage_LaunchEvent stat_package;
    }

    public class ReportStat_QuitEvent : ReportEventBase
    {
        public StatPackage_QuitEvent stat_package;
    }

    public class ReportStat_HeartBeatEvent : ReportEventBase
    {
        public StatPackage_HeartBeatEvent stat_package;
    }

    public static class ShowEvent
    {
        public enum Type
        {
            ELEMENT,
        }
    }

    public static class TaskEvent
    {
        public enum Type
        {
            USER_OPERATION,
        }

        public enum OperationType
        {
            CLICK,
        }
    }

    public static class LaunchEvent
    {
        public enum Source
        {
        }

        public enum Mode
        {
        }
    }

    /// <summary>
    /// An element shown to the user: what was shown (action) and its parameters.
    /// </summary>
    public class EventPackage_Show
    {
        public ShowEvent.Type type;
        public string action;
        public Dictionary<string, string> paramsReplaceXXX;

        public EventPackage_Show(ShowEvent.Type type, string action, Dictionary<string, string> dic)
        {
            this.type = type;
            this.action = action;
            paramsReplaceXXX = dic;
        }
    }

    /// <summary>
    /// A user operation: how it was done, what was operated (action) and its parameters.
    /// </summary>
    public class EventPackage_Task
    {
        public TaskEvent.Type type;
        public TaskEvent.OperationType operation_type;
        public string action;
        public Dictionary<string, string> paramsReplaceXXX;

        public EventPackage_Task(TaskEvent.Type type, TaskEvent.OperationType operation, string action, Dictionary<string, string> dic)
        {
            this.type = type;
            operation_type = operation;
            this.action = action;
            paramsReplaceXXX = dic;
        }
    }

    public class StatPackage_LaunchEvent
    {
        public LaunchEvent.Source source;
        public LaunchEvent.Mode mode;

        public StatPackage_LaunchEvent(LaunchEvent.Source source, LaunchEvent.Mode mode)
        {
            this.source = source;
            this.mode = mode;
        }
    }

    /// <summary>
    /// The session's length in milliseconds, sent on quit.
    /// </summary>
    public class StatPackage_QuitEvent
    {
        public long times;

        public StatPackage_QuitEvent(long times)
        {
            this.times = times;
        }
    }

    /// <summary>
    /// A keep-alive beat: the nominal interval, the beat's number and the measured time since the
    /// previous beat, all in milliseconds but the number.
    /// </summary>
    public class StatPackage_HeartBeatEvent
    {
        public int fre;
        public int seq;
        public int dur;

        public StatPackage_HeartBeatEvent(int iFre, int iSeq, int iDur)
        {
            fre = iFre;
            seq = iSeq;
            dur = iDur;
        }
    }

    /// <summary>
    /// The fields common to all reports: the application and who is using it.
    /// </summary>
    public class CommonPackage
    {
        public AppPackage app_package;
        public IdentityPackage identity_package;
    }

    public class AppPackage
    {
        public string product_name;
        public Platform platform;
        public string language;
        public string channel;
        public int version_code;
        public string version_name;
        public string package_name;
    }

    public enum Platform
    {
        WINDOWS_PC,
    }

    public class IdentityPackage
    {
        public string device_id;
        public string user_id;
    }
}
