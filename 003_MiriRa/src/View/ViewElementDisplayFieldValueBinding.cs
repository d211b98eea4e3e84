/*
 * Describes a binding between a property path on a control and a named data field, with a current
 * value. It raises PropertyChanged whenever one of those three strings actually changes. Each
 * setter compares ordinally and stays silent when the new text is identical. Only FieldName can be
 * set from outside after construction. Clone makes a shallow field copy of the binding.
 */
using System;
using System.ComponentModel;
using Renravel.Common;
using Renravel.Common.Attribute;

namespace MiriRa.View
{
    /// <summary>
    /// Represent binding, that can be associated with control,
    /// in order to push/read data from it to specified field.
    /// </summary>
    public class ViewElementDisplayFieldValueBinding : ICloneable, INotifyPropertyChanged
    {
        private string _propertyPath;

        private string _fieldName;

        private string _value;

        public event PropertyChangedEventHandler PropertyChanged;

        public string PropertyPath
        {
            get
            {
                return _propertyPath;
            }
            private set
            {
                // Ordinal, case-sensitive comparison: changing "Text" to "text" counts as a change
                // and raises the event.
                if (!string.Equals(_propertyPath, value, StringComparison.Ordinal))
                {
                    _propertyPath = value;
                    OnPropertyChanged("PropertyPath");
                }
            }
        }

        public string FieldName
        {
            get
            {
                return _fieldName;
            }
            set
            {
                if (!string.Equals(_fieldName, value, StringComparison.Ordinal))
                {
                    _fieldName = value;
                    OnPropertyChanged("FieldName");
                }
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            private set
            {
                if (!string.Equals(_value, value, StringComparison.Ordinal))
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Any handlers can only be attached after construction, so the three assignments here
        /// raise no events. Passing null leaves the field null without a change.
        /// </summary>
        public ViewElementDisplayFieldValueBinding(string propertyPath, string fieldName, string value)
        {
            PropertyPath = propertyPath;
            FieldName = fieldName;
            Value = value;
        }

        public object Clone()
        {
            try
            {
                // MemberwiseClone copies every field, including the PropertyChanged delegate
                // backing field, so the copy starts with the same subscribers as the original.
                return MemberwiseClone();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "cloning [{0}]", this);
                throw;
            }
        }

        public override string ToString()
        {
            return $"PropertyPath: {PropertyPath}, FieldName: {FieldName}, Value: {Value}";
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
