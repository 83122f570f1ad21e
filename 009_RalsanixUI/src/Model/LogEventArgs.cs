using System;
using log4net.Core;

namespace Ralsanix.UI.Model
{
    public class LogEventArgs : EventArgs
    {
        /// <summary>
        /// To get the Log message.
        /// </summary>
        public string Data { get; }

        /// <summary>
        /// To get the Time Stamp of the log message.
        /// </summary>
        public string TimeStamp { get; }

        /// <summary>
        /// To get the Log level of the Log message.
        /// </summary>
        public string Level { get; }

        public LogEventArgs(LoggingEvent loggingEvent)
        {
            // A null message object throws here.
            Data = loggingEvent.MessageObject.ToString();
            // Drops the date and uses the current culture. For example, an event at 14:05:09 gives
            // "2:05:09 PM" under en-US.
            TimeStamp = loggingEvent.TimeStamp.ToLongTimeString();
            Level = loggingEvent.Level.ToString();
        }
    }
}
