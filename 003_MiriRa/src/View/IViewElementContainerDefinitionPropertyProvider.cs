using System;
using System.Collections.Generic;
using System.ComponentModel;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    /// <summary>
    /// Specifies the behavior for things that provide runtime properties to view element container definitions
    /// </summary>
    public interface IViewElementContainerDefinitionPropertyProvider<TModelType>: IImmutableObject, ICloneable, INotifyPropertyChanged where TModelType: IModelDefinition
    {
        /// <summary>
        /// Gets a list of any translation keys in the provider
        /// </summary>
        IEnumerable<string> TranslationKeys { get; }

        /// <summary>
        /// Adds the members to the type's user defined properties.
        /// </summary>
        /// <param name="viewType">The view type.</param>
        void AddMembersToType(ComplexTypeDefinition viewType);

        /// <summary>
        /// Adds the values currently held in this property to the instance of the user defined properties on the view
        /// </summary>
        /// <param name="typeInstance">The view.</param>
        void AddValuesToTypeInstance(TypeDefinitionInstance typeInstance);
    }
}
