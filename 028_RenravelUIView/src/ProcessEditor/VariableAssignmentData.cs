using MiriRa.TypeDefinition;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// A bindable assignment of a value to a variable.
    /// </summary>
    public class VariableAssignmentData : INotifyPropertyChanged
    {
        #region Member Variables

        /// <summary>
        /// Variable compares with Equals, so reassigning an equal definition raises no
        /// notification.
        /// </summary>
        private IVariableDefinition variable;
        /// <summary>
        /// Value compares ordinally, so a change in case alone raises PropertyChanged.
        /// </summary>
        private string value;

        #endregion Member Variables

        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets the variable.
        /// </summary>
        public IVariableDefinition Variable { get => variable; set { if (Equals(variable, value)) { return; } variable = value; OnPropertyChanged(); } }

        /// <summary>
        /// Gets or sets the assigned value.
        /// </summary>
        public string Value { get => this.value; set { if (string.Equals(this.value, value, StringComparison.Ordinal)) { return; } this.value = value; OnPropertyChanged(); } }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableAssignmentData"/> class.
        /// </summary>
        public VariableAssignmentData(IVariableDefinition variable, string value)
        {
            // Set through the properties, but nothing can be subscribed yet, so construction
            // raises no visible notifications.
            Variable = variable;
            Value = value;
        }

        #endregion Constructor

        #region Protected Methods

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion Protected Methods
    }
}
