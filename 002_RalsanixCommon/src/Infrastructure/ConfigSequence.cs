/*
 * Holds one configuration entry: a switch identifier and a duration, both strings, plus a list of
 * unsigned integer pairs. Each setter raises `PropertyChanged` only when the stored value actually
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Ralsanix.Common.Infrastructure
{
    public class ConfigSequence : INotifyPropertyChanged
    {
        private string mSwitchID = string.Empty;

        public string SwitchID
        {
            get
            {
                return this.mSwitchID;
            }
            set
            {
                // A null assignment is ignored, so the string stays non-null from its empty start;
                // an equal value raises no notification.
                if (value == null || value.Equals(this.mSwitchID)) { return; }
                this.mSwitchID = value;
                this.NotifyPropertyChange("SwitchID");
            }
        }

        private string mDuration = string.Empty;

        public string Duration
        {
            get
            {
                return this.mDuration;
            }
            set
            {
                if (value == null || value.Equals(this.mDuration)) { return; }
                this.mDuration = value;
                this.NotifyPropertyChange("Duration");
            }
        }

        /// <summary>
        /// Null until a list is assigned.
        /// </summary>
        private List<KeyValuePair<UInt32, UInt32>> mOutList;

        public List<KeyValuePair<UInt32, UInt32>> OutList
        {
            get { return this.mOutList; }
            set
            {
                // Comparison is by reference: reassigning the same list, or changing its contents,
                // raises no notification.
                if (value == this.mOutList) { return; }
                mOutList = value;
                this.NotifyPropertyChange("OutList");
            }
        }

        #region INotifyPropertyChanged Members

        /// <param name="propertyName"></param>
        public void NotifyPropertyChange(string propertyName)
        {
            // The local copy keeps a handler removed after the null check from causing a null
            // invocation.
            PropertyChangedEventHandler PropertyChangedHandler = PropertyChanged;
            if (PropertyChangedHandler != null)
                PropertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
