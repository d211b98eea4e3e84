using System;
using System.Collections.Generic;
using System.ComponentModel;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;

namespace MiriRa.View
{
    /// <summary>
    /// Represents an option of a UiAction input.
    /// </summary>
    /// <seealso cref="INotifyPropertyChanged" />
    /// <seealso cref="ICloneable" />
    public class ViewElementUiActionStaticUiParameterInputDefinition : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string m_Name;

        /// <summary>
        /// Gets or sets the name which is used as static UI parameter key within the UiAction behavior.
        /// </summary>
        /// <value>The name which is used as static UI parameter key within the UiAction behavior.</value>
        public string Name
        {
            get { return m_Name; }
            set
            {
                // The comparison is ordinal. Name serves as the parameter key in the behaviour, so
                // case differences count.
                if( string.Equals( m_Name, value, StringComparison.Ordinal ) ) return;

                m_Name = value;
                OnPropertyChanged( "Name" );
            }
        }

        private string m_Label;

        /// <summary>
        /// Gets or sets the option's label.
        /// </summary>
        /// <value>The option's label.</value>
        public string Label
        {
            get { return m_Label; }
            set
            {
                // The comparison is ordinal; an equal value raises no event.
                if( string.Equals( m_Label, value, StringComparison.Ordinal ) ) return;

                m_Label = value;
                OnPropertyChanged( "Label" );
            }
        }

        private string m_Description;

        /// <summary>
        /// Gets or sets the description which describes the UiAction option.
        /// </summary>
        /// <value>The description which describes the UiAction option.</value>
        public string Description
        {
            get { return m_Description; }
            set
            {
                // The comparison is ordinal; an equal value raises no event.
                if( string.Equals( m_Description, value, StringComparison.Ordinal ) ) return;

                m_Description = value;
                OnPropertyChanged( "Description" );
            }
        }

        private string m_EditorType;

        /// <summary>
        /// Gets or sets the editor localization to use for editing the option value.
        /// </summary>
        /// <value>The editor localization to use for editing the option value.</value>
        public string EditorType
        {
            get { return m_EditorType; }
            set
            {
                // The comparison is ordinal; an equal value raises no event.
                if( string.Equals( m_EditorType, value, StringComparison.Ordinal ) ) return;

                m_EditorType = value;
                OnPropertyChanged( "EditorType" );
            }
        }

        /// <summary>
        /// This field is not set by the constructors and starts as null.
        /// </summary>
        private IEnumerable<ViewElementDisplayFieldOption> m_Options;

        /// <summary>
        /// Gets or sets the options while are used for local surveys with distinct options.
        /// </summary>
        /// <value>The options while are used for local surveys with distinct options.</value>
        public IEnumerable<ViewElementDisplayFieldOption> Options
        {
            get { return m_Options; }
            set
            {
                // This uses object.Equals, which compares references for most sequences, so a new
                // sequence with the same items still counts as a change and raises the event.
                if( Equals( Options, value ) ) return;

                m_Options = value;
                OnPropertyChanged( "Options" );
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewElementUiActionStaticUiParameterInputDefinition"/> class.
        /// </summary>
        public ViewElementUiActionStaticUiParameterInputDefinition() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewElementUiActionStaticUiParameterInputDefinition" /> class.
        /// </summary>
        /// <param name="name">The normalized name of the option.</param>
        /// <param name="label">The friendly label of the option.</param>
        /// <param name="description">The friendly description of the option.</param>
        /// <param name="editorType">The editor localization to use for editing the option value.</param>
        public ViewElementUiActionStaticUiParameterInputDefinition( [NotNull] string name, [NotNull] string label, [CanBeNull] string description, [NotNull] string editorType )
        {
            // Name, label and editor type must be non-empty; description may be null or empty.
            Guard.Empty( name, "name" );
            Guard.Empty( label, "label" );
            Guard.Empty( editorType, "editorType" );

            // Each assignment goes through its setter and raises PropertyChanged, although no
            // handler can be attached during construction.
            Name         = name;
            Label          = label;
            Description    = description;
            EditorType = editorType;
        }

        /// <summary>
        /// Returns a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            try
            {
                // The four strings are passed to the new instance, and Options is set on it
                // so the clone shares the same options sequence.
                return new ViewElementUiActionStaticUiParameterInputDefinition( Name, Label, Description, EditorType ) { Options = Options };
            }
            catch( Exception ex )
            {
                // The failure is logged with this instance, then rethrown.
                ex.LogException( "creating a clone of the UiAction StaticUiParameter [{0}]", this );
                throw;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to this instance.
        /// </summary>
        /// <param name="otherResource">The <see cref="object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals( object otherResource )
        {
            if( otherResource == null ) return false;
            if( ReferenceEquals( this, otherResource ) ) return true;
            // The exact runtime type must match, so a derived instance never equals a base one.
            if( otherResource.GetType() != GetType() ) return false;

            return Equals( (ViewElementUiActionStaticUiParameterInputDefinition)otherResource );
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Null and empty values contribute 0 alike. The multiply-and-XOR chain with 397
                // makes field order matter.
                int hashCode = (!string.IsNullOrEmpty( Name ) ? Name.GetHashCode() : 0);

                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty( Label ) ? Label.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty( Description ) ? Description.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty( EditorType ) ? EditorType.GetHashCode() : 0);

                return hashCode;
            }
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format( "Name: {0}, Label: {1}, Description: {2}, EditorType: {3}", Name, Label, Description, EditorType );
        }

        /// <summary>
        /// Called when a property value changes.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged( string propertyName )
        {
            PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }

        private bool Equals( ViewElementUiActionStaticUiParameterInputDefinition other )
        {
            // Four fields are compared with ordinal string equality; Options is not compared.
            return string.Equals( Name, other.Name ) && string.Equals( Label, other.Label ) && string.Equals( Description, other.Description ) && string.Equals( EditorType, other.EditorType );
        }
    }
}
