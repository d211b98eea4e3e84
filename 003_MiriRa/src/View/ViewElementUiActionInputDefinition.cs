using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;

namespace MiriRa.View
{
    /// <summary>
    /// Represents an input definition of a UiAction within an behavior of a <see cref="IViewElement" />.
    /// </summary>
    public class ViewElementUiActionInputDefinition : INotifyPropertyChanged
    {
        /// <summary>
        /// Created only by the constructors that receive a type of StaticUiParameterList, so the
        /// methods that touch it first check Type against that value.
        /// </summary>
        private readonly List<ViewElementUiActionStaticUiParameterInputDefinition> m_StaticUiParameters;

        /// <summary>
        /// The input type is fixed at construction; the setter is private and only the constructors
        /// assign it.
        /// </summary>
        private ViewElementUiActionInputType m_Type;
        private string m_Label;
        private string m_AdditionalLabel;
        private string m_Description;
        private string m_BehaviorType;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the type of the input within a UiAction.
        /// </summary>
        /// <value>
        /// The type of the input within a UiAction.
        /// </value>
        public ViewElementUiActionInputType Type
        {
            get { return m_Type; }
            private set
            {
                // Setting the same type again raises no PropertyChanged event.
                if( m_Type == value ) return;

                m_Type = value;
                OnPropertyChanged( "Type" );
            }
        }

        /// <summary>
        /// Gets the label of the input defined within a UiAction.
        /// </summary>
        /// <value>
        /// The label of the input defined within a UiAction.
        /// </value>
        public string Label
        {
            get { return m_Label; }
            set
            {
                // The comparison is ordinal and case-sensitive, so "Name" and "name" count as
                // different and raise PropertyChanged; null and null count as equal.
                if( string.Equals( m_Label, value, StringComparison.Ordinal ) ) return;

                m_Label = value;
                OnPropertyChanged( "Label" );
            }
        }

        /// <summary>
        /// Gets the additional label of the input defined within a UiAction.
        /// </summary>
        /// <value>
        /// The additional label of the input defined within a UiAction.
        /// </value>
        public string AdditionalLabel
        {
            get { return m_AdditionalLabel; }
            set
            {
                // The comparison is ordinal, so a change that differs only in case still raises
                // PropertyChanged.
                if( string.Equals( m_AdditionalLabel, value, StringComparison.Ordinal ) ) return;

                m_AdditionalLabel = value;
                OnPropertyChanged( "AdditionalLabel" );
            }
        }

        /// <summary>
        /// Gets the description of the input defined within a UiAction.
        /// </summary>
        /// <value>
        /// The description of the input defined within a UiAction.
        /// </value>
        public string Description
        {
            get { return m_Description; }
            set
            {
                // The comparison is ordinal; assigning an equal string raises no event.
                if( string.Equals( m_Description, value, StringComparison.Ordinal ) ) return;

                m_Description = value;
                OnPropertyChanged( "Description" );
            }
        }

        /// <summary>
        /// Gets the UiActionBehaviorType of the input defined within a UiAction.
        /// </summary>
        /// <value>
        /// The UiActionBehaviorType of the input defined within a UiAction.
        /// </value>
        public string BehaviorType
        {
            get { return m_BehaviorType; }
            set
            {
                // The comparison is ordinal, so a change that differs only in case is reported.
                if( string.Equals( m_BehaviorType, value, StringComparison.Ordinal ) ) return;

                m_BehaviorType = value;
                OnPropertyChanged( "BehaviorType" );
            }
        }

        private bool m_IsUiParameterBuilderList;

        /// <summary>
        /// Gets a value indicating whether this instance is dynamic UI parameter builder list.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is dynamic UI parameter builder list; otherwise, <c>false</c>.
        /// </value>
        public bool IsUiParameterBuilderList
        {
            get { return m_IsUiParameterBuilderList; }
            set
            {
                // Assigning the current value raises no event, so bindings are not refreshed for a
                // no-op.
                if( m_IsUiParameterBuilderList == value ) return;

                m_IsUiParameterBuilderList = value;
                OnPropertyChanged( "IsUiParameterBuilderList" );
            }
        }

        /// <summary>
        /// Gets the static ui parameters.
        /// </summary>
        /// <value>
        /// The static ui parameters.
        /// </value>
        public ReadOnlyCollection<ViewElementUiActionStaticUiParameterInputDefinition> StaticUiParameters
        {
            // Callers get a read-only collection and must use the Add, Remove and Clear methods to
            // change the list, which keeps the type check in one place.
            get { return m_StaticUiParameters.ToReadOnlyCollection(); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewElementUiActionInputDefinition" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public ViewElementUiActionInputDefinition( ViewElementUiActionInputType type )
        {
            // Type is assigned through its setter, so PropertyChanged is raised even here. No
            // handler can be attached yet, so the event reaches no one.
            Type = type;

            // The list is created only for a StaticUiParameterList input; other input types keep
            // it null.
            if( type == ViewElementUiActionInputType.StaticUiParameterList )
            {
                m_StaticUiParameters = new List<ViewElementUiActionStaticUiParameterInputDefinition>();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewElementUiActionInputDefinition"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="behaviorType">Type of the behavior.</param>
        public ViewElementUiActionInputDefinition( ViewElementUiActionInputType type, string behaviorType )
        {
            // This constructor sets only the type and behaviour type; the labels and description
            // stay null.
            Type           = type;
            BehaviorType = behaviorType;

            // The list exists only for a StaticUiParameterList input, as in the other constructors.
            if( type == ViewElementUiActionInputType.StaticUiParameterList )
            {
                m_StaticUiParameters = new List<ViewElementUiActionStaticUiParameterInputDefinition>();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewElementUiActionInputDefinition" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="label">The label.</param>
        /// <param name="additionalLabel">The additional label.</param>
        /// <param name="description">The description.</param>
        /// <param name="behaviorType">Type of the behavior.</param>
        public ViewElementUiActionInputDefinition( ViewElementUiActionInputType type, string label, string additionalLabel, string description, string behaviorType )
        {
            Type                 = type;
            Label                  = label;
            AdditionalLabel      = additionalLabel;
            Description            = description;
            BehaviorType = behaviorType;

            // This uses the same rule as the single-argument constructor: the list exists only for
            // a StaticUiParameterList input.
            if( type == ViewElementUiActionInputType.StaticUiParameterList )
            {
                m_StaticUiParameters = new List<ViewElementUiActionStaticUiParameterInputDefinition>();
            }
        }

        /// <summary>
        /// Removes the static UI parameter.
        /// </summary>
        /// <param name="staticUiParameter">The static UI parameter.</param>
        public void RemoveStaticUiParameter( ViewElementUiActionStaticUiParameterInputDefinition staticUiParameter )
        {
            try
            {
                // For any other input type the call does nothing and raises no error. Removing an
                // item that is not in the list also does nothing.
                if( Type == ViewElementUiActionInputType.StaticUiParameterList )
                {
                    m_StaticUiParameters.Remove( staticUiParameter );
                }
            }
            catch( Exception ex )
            {
                // The exception is logged with the item and this instance, then rethrown
                // unchanged, so callers still see the original failure.
                ex.LogException( "removing option [{0}] from [{1}]", staticUiParameter, this );
                throw;
            }
        }

        /// <summary>
        /// Adds the UI parameter.
        /// </summary>
        /// <param name="staticUiParameter">The static UI parameter.</param>
        public void AddStaticUiParameter( ViewElementUiActionStaticUiParameterInputDefinition staticUiParameter )
        {
            try
            {
                // A null item is rejected before the type check, so null fails even when the input
                // type would ignore the call.
                Guard.NullArgument( staticUiParameter, "staticUiParameter" );

                // For types other than StaticUiParameterList the item is silently dropped. Adding
                // the same instance twice stores it twice, because List allows duplicates.
                if( Type == ViewElementUiActionInputType.StaticUiParameterList )
                {
                    m_StaticUiParameters.Add( staticUiParameter );
                }
            }
            catch( Exception ex )
            {
                ex.LogException( "adding static ui parameter to [{0}]", this );
                throw;
            }
        }

        /// <summary>
        /// Adds a range of static UI parameters.
        /// </summary>
        /// <param name="staticUiParameters">The options collection.</param>
        public void AddRangeStaticUiParameters( ObservableCollection<ViewElementUiActionStaticUiParameterInputDefinition> staticUiParameters )
        {
            try
            {
                // A null collection is rejected even when the input type would ignore it.
                Guard.NullArgument( staticUiParameters, "staticUiParameters" );

                // The items are appended in the collection's order; existing entries are kept, and
                // duplicates are not filtered.
                if( Type == ViewElementUiActionInputType.StaticUiParameterList )
                {
                    // The references are copied into the internal list, so later changes to the
                    // passed collection do not affect this list, while the items themselves remain
                    // shared.
                    m_StaticUiParameters.AddRange( staticUiParameters );
                }
            }
            catch( Exception ex )
            {
                ex.LogException( "adding range of static ui parameters to [{0}]", this );
                throw;
            }
        }

        /// <summary>
        /// Clears all static UI parameters.
        /// </summary>
        public void ClearStaticUiParameters()
        {
            try
            {
                // For other input types, clearing does nothing.
                if( Type == ViewElementUiActionInputType.StaticUiParameterList )
                {
                    m_StaticUiParameters.Clear();
                }
            }
            catch( Exception ex )
            {
                ex.LogException( "clearing all static ui parameters from [{0}]", this );
                throw;
            }
        }

        /// <summary>
        /// Returns a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public object Clone()
        {
            try
            {
                // The clone goes through the five-argument constructor, so it gets its own empty
                // list whenever the type is StaticUiParameterList.
                var clone = new ViewElementUiActionInputDefinition( Type, Label, AdditionalLabel, Description, BehaviorType );

                // The list is present only for a StaticUiParameterList input, and the clone then
                // has a list of its own to receive the copies.
                if( m_StaticUiParameters != null )
                {
                    // Each parameter is cloned instead of shared, so editing a parameter on the
                    // clone leaves the original untouched.
                    clone.m_StaticUiParameters.AddRange( m_StaticUiParameters.Convert( option => (ViewElementUiActionStaticUiParameterInputDefinition)option.Clone() ) );
                }

                return clone;
            }
            catch( Exception ex )
            {
                // The failure is logged with this instance and rethrown so the caller sees it.
                ex.LogException( "creating a clone of the resource reference [{0}]", this );
                throw;
            }
        }


        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="otherResource">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals( object otherResource )
        {
            // The checks run in this order: null, then the same reference, then the exact runtime
            // type. An instance of a derived type is therefore never equal to a base instance,
            // even when all fields match.
            if( otherResource == null ) return false;
            if( ReferenceEquals( this, otherResource ) ) return true;
            if( otherResource.GetType() != GetType() ) return false;

            // This cast is safe because the type check above has passed.
            return Equals( (ViewElementUiActionInputDefinition)otherResource );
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
                // Null and empty strings both contribute 0, so a null Label and an empty Label
                // hash the same, which matches string.Equals treating them as different only for
                // equality.
                var hashCode = !string.IsNullOrEmpty( Label ) ? Label.GetHashCode() : 0;
                // Multiplying by the odd prime 397 before the XOR makes the field order matter.
                // For example, swapping Label and AdditionalLabel usually gives a different hash.
                hashCode = (hashCode * 397) ^ ( !string.IsNullOrEmpty( AdditionalLabel ) ? AdditionalLabel.GetHashCode() : 0 );
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty( Description ) ? Description.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (!string.IsNullOrEmpty( BehaviorType ) ? BehaviorType.GetHashCode() : 0);
                // The enum value is folded in as its underlying integer.
                hashCode = (hashCode * 397) ^ (int)Type;

                // Parameters are hashed in list order, so the same items in a different order give
                // a different hash.
                if( !m_StaticUiParameters.IsNullOrEmpty() )
                {
                    foreach( ViewElementUiActionStaticUiParameterInputDefinition option in m_StaticUiParameters )
                    {
                        hashCode = (hashCode * 397) ^ option.GetHashCode();
                    }
                }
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
            return string.Format( "Type: {0}, Label: {1}, AdditionalLabel: {2}, Description: {3}, BehaviorType: {4}", Type, Label, AdditionalLabel, Description, BehaviorType );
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

        private bool Equals( ViewElementUiActionInputDefinition other )
        {
            // Equality uses ordinal string comparison on the four strings plus Type and the static
            // parameters in list order.
            return string.Equals( Label, other.Label ) && string.Equals( AdditionalLabel, other.AdditionalLabel ) && string.Equals( Description, other.Description ) && string.Equals( BehaviorType, other.BehaviorType ) && Type == other.Type
                && StaticUiParametersEqual( m_StaticUiParameters, other.m_StaticUiParameters );
        }

        private static bool StaticUiParametersEqual( List<ViewElementUiActionStaticUiParameterInputDefinition> first, List<ViewElementUiActionStaticUiParameterInputDefinition> second )
        {
            int firstCount  = first == null ? 0 : first.Count;
            int secondCount = second == null ? 0 : second.Count;
            if( firstCount != secondCount ) return false;

            for( int i = 0; i < firstCount; i++ )
            {
                if( !object.Equals( first[i], second[i] ) ) return false;
            }
            return true;
        }
    }
}
