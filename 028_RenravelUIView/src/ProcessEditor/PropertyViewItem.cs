using MiriRa.TypeDefinition;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// A bindable property with its data type and expression value.
    /// </summary>
    public class PropertyViewItem : INotifyPropertyChanged, ICloneable
    {
        #region Member Variables

        /// <summary>
        /// Every setter skips equal values, so PropertyChanged fires only on a real change; strings
        /// compare ordinally, so a case change counts.
        /// </summary>
        private string name;
        private ITypeDefinition dataType;
        private string expressionValue;
        private bool isOptional;

        #endregion Member Variables

        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name { get => name; set { if (string.Equals(name, value, StringComparison.Ordinal)) { return; } name = value; OnPropertyChanged(); } }

        /// <summary>
        /// Gets or sets the data type.
        /// </summary>
        public ITypeDefinition DataType { get => dataType; set { if (Equals(dataType, value)) { return; } dataType = value; OnPropertyChanged(); } }

        /// <summary>
        /// Gets or sets the expression value.
        /// </summary>
        public string ExpressionValue { get => expressionValue; set { if (string.Equals(expressionValue, value, StringComparison.Ordinal)) { return; } expressionValue = value; OnPropertyChanged(); } }

        /// <summary>
        /// Gets or sets whether the property is optional.
        /// </summary>
        public bool IsOptional { get => isOptional; set { if (isOptional == value) { return; } isOptional = value; OnPropertyChanged(); } }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyViewItem"/> class.
        /// </summary>
        public PropertyViewItem(string name, ITypeDefinition dataType, string expressionValue, bool isOptional)
        {
            // Raises PropertyChanged for each property, but no handler can be attached yet during
            // construction.
            Name = name;
            DataType = dataType;
            ExpressionValue = expressionValue;
            IsOptional = isOptional;
        }

        /// <summary>
        /// Initializes a new optional instance of the <see cref="PropertyViewItem"/> class.
        /// </summary>
        public PropertyViewItem(string name, ITypeDefinition dataType, string expressionValue)
        {
            Name = name;
            DataType = dataType;
            ExpressionValue = expressionValue;
            // This overload always makes the item optional.
            IsOptional = true;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Creates a copy of this item.
        /// </summary>
        public object Clone() => new PropertyViewItem(Name, DataType, ExpressionValue, IsOptional);

        /// <summary>
        /// Copies the values of another item into this item.
        /// </summary>
        public void UpdateFrom(PropertyViewItem other)
        {
            // Goes through the setters, so bound views receive notifications only for values that
            // actually differ; other must not be null.
            Name = other.Name;
            DataType = other.DataType;
            ExpressionValue = other.ExpressionValue;
            IsOptional = other.IsOptional;
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion Protected Methods
    }
}
