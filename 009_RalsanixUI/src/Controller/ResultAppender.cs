using System;
using System.Windows;
using log4net.Appender;
using log4net.Core;
using Ralsanix.UI.Model;

namespace Ralsanix.UI.Controller
{
    /// <summary>
    /// Hands every log entry meant for display to the observer's log panel, on the UI thread.
    /// </summary>
    public class ResultAppender : AppenderSkeleton
    {
        /// <summary>
        /// Event property set by RalsanixController.Log; entries without it are displayed.
        /// </summary>
        public const string DISPLAY_REQUIRED = "displayRequired";

        private readonly IRalsanixObserver mObserver;

        public ResultAppender(IRalsanixObserver observer)
        {
            mObserver = observer;
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (loggingEvent.MessageObject == null || loggingEvent.Properties[DISPLAY_REQUIRED] is false)
            {
                return;
            }
            LogEventArgs logEventArgs = new LogEventArgs(loggingEvent);
            Application.Current.Dispatcher.BeginInvoke(new Action(() => mObserver.ResultUpdate(this, logEventArgs)));
        }
    }
}
