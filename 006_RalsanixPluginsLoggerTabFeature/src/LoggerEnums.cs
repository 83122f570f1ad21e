namespace Ralsanix.Plugins.LoggerTabFeature
{
    /// <summary>
    /// The log view the user chose; Error and Developer need the device password.
    /// </summary>
    public enum LogCategory
    {
        Electrical = 0,
        Developer = 1,
        Relay = 2,
        Error = 3
    }

    /// <summary>
    /// The names of these three enums are LoggerResource keys whose texts equal the decoded
    /// type and level texts.
    /// </summary>
    public enum LogType
    {
        Critical = 0
    }

    public enum LogLevel
    {
        NA = 0
    }

    public enum LoggerFilterType
    {
        Critical = 0
    }
}
