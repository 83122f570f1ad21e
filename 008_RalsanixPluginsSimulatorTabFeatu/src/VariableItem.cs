/*
 * Holds one variable's descriptive fields and value slots as bindable properties. Every setter
 * returns early when the new value equals the current one; otherwise it stores the value and calls
 * NotifyPropertyChange with the property name, so listeners hear only real changes. The string
 * properties start empty and ignore null, so they are never null. The object-typed values use
 * reference comparison, and the enum values compare by value.
 */
using Ralsanix.Common.Infrastructure;
using Ralsanix.Interfaces;
using System;

namespace Ralsanix.Plugins.SimulatorTabFeature
{
    public class VariableItem : BaseEntity
    {
        #region Fields
        private VarDataType mType;
        private VarClass mClass;
        /// <summary>
        /// Value, OutPutValue and DisplayValue are stored separately, with no conversion between
        /// them here.
        /// </summary>
        private object mValue;
        private object mOutPutValue;
        private object mDisplayValue;
        private SvarAccessType mUserAccess;

        /// <summary>
        /// Starts as String.Empty; with the setter's null check, Source is never null.
        /// </summary>
        private string mSource = String.Empty;
        public string Source
        {
            get { return mSource; }
            set
            {
                // A null assignment is ignored, not turned into empty: setting Source to null
                // keeps the previous text.
                if ((value == null) || value.Equals(mSource))
                    return;
                mSource = value;
                NotifyPropertyChange("Source");
            }
        }

        private string mTag = String.Empty;
        public string Tag
        {
            get { return mTag; }
            set
            {
                if ((value == null) || value.Equals(mTag))
                    return;
                mTag = value;
                NotifyPropertyChange("Tag");
            }
        }

        private string mFunctionBlock = String.Empty;
        public string FunctionBlock
        {
            get { return mFunctionBlock; }
            set
            {
                if ((value == null) || value.Equals(mFunctionBlock))
                    return;
                mFunctionBlock = value;
                NotifyPropertyChange("FunctionBlock");
            }
        }

        public VarDataType Type
        {
            get { return mType; }
            set
            {
                // Enums compare by value, so reassigning the current type raises no notification.
                if (value == mType)
                    return;
                mType = value;
                NotifyPropertyChange("Type");
            }
        }

        private string mScope = String.Empty;
        public string Scope
        {
            get { return mScope; }
            set
            {
                if ((value == null) || value.Equals(mScope))
                    return;
                mScope = value;
                NotifyPropertyChange("Scope");
            }
        }

        public VarClass Class
        {
            get { return mClass; }
            set
            {
                if (value == mClass)
                    return;
                mClass = value;
                NotifyPropertyChange("Class");
            }
        }

        private string mComment = String.Empty;
        public string Comment
        {
            get { return mComment; }
            set
            {
                if ((value == null) || value.Equals(mComment))
                    return;
                mComment = value;
                NotifyPropertyChange("Comment");
            }
        }

        public object Value
        {
            get { return mValue; }
            set
            {
                // Both operands are object, so == compares references: assigning a freshly boxed 5
                // over an earlier boxed 5 still stores it and raises Value, while assigning the
                // same reference does nothing.
                if (value == mValue)
                    return;
                mValue = value;
                NotifyPropertyChange("Value");
            }
        }

        public object OutPutValue
        {
            get { return mOutPutValue; }
            set
            {
                if (value == mOutPutValue)
                    return;
                mOutPutValue = value;
                NotifyPropertyChange("OutPutValue");
            }
        }

        public object DisplayValue
        {
            get { return mDisplayValue; }
            set
            {
                // Uses the same reference comparison as Value; a separately built string with
                // equal text still notifies.
                if (value == mDisplayValue)
                    return;
                mDisplayValue = value;
                NotifyPropertyChange("DisplayValue");
            }
        }

        public SvarAccessType UserAccess
        {
            get { return mUserAccess; }
            set
            {
                if (value == mUserAccess)
                    return;
                mUserAccess = value;
                NotifyPropertyChange("UserAccess");
            }
        }

        #endregion
    }    
}
