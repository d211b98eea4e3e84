/*
 * Holds one variable direction together with its text, so both can be bound in WPF and kept up to
 * date. Each setter stores its value and raises PropertyChanged only when the value really
 * changes. Through the constructor the initial values go through the same setters.
 * OnPropertyChanged is the single place where the event is raised.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using MiriRa;

namespace Renravel.UI.Common.UserControls.ProcessInputOutputVariablesEditor
{
    public class VariableTypeDescription : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private MiriRa.VariableDefinition.VariableType _variableType;

        public MiriRa.VariableDefinition.VariableType VariableType
        {
            get { return _variableType; }
            set
            {
                // Returning early on an equal value keeps bindings from refreshing when nothing
                // changed.
                if (_variableType == value)
                {
                    return;
                }

                _variableType = value;
                OnPropertyChanged("VariableType");
            }
        }

        private String _description;

        public String Description
        {
            get { return _description; }
            set
            {
                // The comparison is ordinal, so "Input" and "input" count as different and raise
                // the event. Two nulls count as equal.
                if (String.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public VariableTypeDescription(MiriRa.VariableDefinition.VariableType variableType, String description)
        {
            // The setters are used here too, but no handler can be attached yet, so no event
            // reaches anyone. A direction equal to the enum's default value does not even change
            // the field.
            VariableType = variableType;
            Description = description;
        }

        protected virtual void OnPropertyChanged([SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods", MessageId = "onPropertyChanged")] String propertyName)
        {
            // The handler is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot cause a null call.
            PropertyChangedEventHandler onPropertyChanged = PropertyChanged;

            if (onPropertyChanged != null)
            {
                onPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
