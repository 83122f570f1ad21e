/*
 * Gives derived objects a `NotifyPropertyChange` helper that raises `PropertyChanged` with the
 * given property name, and raises nothing when no handler is attached.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ralsanix.Common.Infrastructure
{
    public class BaseEntity : INotifyPropertyChanged
    {
        /// <param name="propertyName"></param>
        public void NotifyPropertyChange(string propertyName)
        {
            // Copying the event to a local means a handler removed after the null check cannot
            // cause a null invocation.
            var PropertyChangedHandler = PropertyChanged;
            if (PropertyChangedHandler != null)
                PropertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
        }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
