namespace Ralsanix.PluginLoader
{
    /// <summary>
    /// Log levels; the other spellings the parts use are aliases of the level they mean.
    /// </summary>
    public enum EnumLogLevel
    {
        NONE = 0,

        Debug = 1,
        DEBUG = Debug,
        Verbose = Debug,

        Info = 2,
        info = Info,
        INFO = Info,
        Information = Info,
        infoLog = Info,
        NOTE = Info,
        Log = Info,
        AppLog = Info,
        SUCCESS = Info,

        Warn = 3,
        warn = Warn,
        WARN = Warn,
        Warning = Warn,
        WARNING = Warn,
        LogLevelWarning = Warn,

        Error = 4,
        ERROR = Error,
        EnumLogLevelError = Error,
        LogLevelError = Error,
        exception = Error,
        errLog = Error,
        FAIL = Error,
        Fatal = Error,
        CRITICAL = Error,
        Critical = Error,
        High = Error
    }
}
