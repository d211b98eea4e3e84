/*
 * Describes one property being edited for a view element: its name, its chosen data type, and an
 * optional existing entity property that it inherits. IsComplete requires a name and a type, and
 * for an inherited property also a type that differs from the inherited one. DataTypes lists the
 * selectable types, taken either from the inherited property's suitable types or from all
 * declarable entity and built-in types, together with their list forms.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PropertyChanged;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using JetBrains.Annotations;

namespace Renravel.UI.View.ViewElementEditor
{
    public class ViewElementProperty : INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public string PropertyName { get; set; }

        public ITypeDefinition DataType { get; set; }

        public bool IsRequired { get; set; }

        public SimpleEntityDefinitionProperty CurrentProperty { get; set; }

        public bool IsInherited => CurrentProperty != null && CurrentProperty.IsInherited;

        public IEnumerable<ITypeDefinition> DataTypes => DetermineDataTypes();

        public bool IsComplete 
        {
            get
            {
                var complete = PropertyName.IsNotEmpty() && DataType != null;

                if (complete && IsInherited)
                {
                    // If the inherited type is selected again, the property stays incomplete.
                    complete = !Equals(DataType, CurrentProperty.DataType);
                }

                return complete;
            }
        }

        #endregion

        #region Methods

        [NotNull]
        private IEnumerable<ITypeDefinition> DetermineDataTypes()
        {
            var singleTypes = Enumerable.Empty<ITypeDefinition>();
            var listTypes = Enumerable.Empty<ITypeDefinition>();

            if (IsInherited)
            {
                // For an inherited list property, only list types are offered, each wrapping a
                // suitable item type, and singleTypes stays empty.
                if (CurrentProperty.DataType.IsList())
                {
                    listTypes = CurrentProperty
                        .DetermineSuitableDataTypes(GlobalContext.Current)
                        .Select(listItemTypeDefinition => new ListTypeDefinition(listItemTypeDefinition));
                }
                else
                {
                    singleTypes = CurrentProperty.DetermineSuitableDataTypes(GlobalContext.Current);
                }
            }
            else
            {
                singleTypes = TypeDefinitionService.Current
                    .RetrieveDeclarableDataTypes(GlobalContext.Current)
                    .Where(type => type.Classification.HasFlag(TypeDefinitionClassification.Entity) || type.IsBuiltIn())
                    .ToList();

                listTypes = singleTypes.Select(
                        listItemTypeDefinition => new ListTypeDefinition(listItemTypeDefinition))
                    .OrderBy(type => type.QualifiedName);
            }

            // Single types come first, sorted by classification and then name, followed by list
            // types sorted by name; Union also removes duplicates by equality.
            return singleTypes
                .OrderBy(type => type.Classification)
                .ThenBy(type => type.QualifiedName)
                .Union(listTypes.OrderBy(type => type.QualifiedName));
        }

        #endregion
    }
}
