/*
 * Edits one property of a view element definition and keeps the definition's list of per-property
 * default values in step with the editor's DefaultValue. Relationships are turned off and default
 * values are turned on. The data types on offer depend on the property. An inherited or merged
 * simple property gets only the types it reports as suitable. Any other property gets the view
 * element definitions, wrapped as type definitions, followed by the built-in declarable types. The
 * view element type query is built on first use and kept for the life of the instance.
 */
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.View;
using Renravel.UI.View.EntityEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Renravel.Infrastructure.UserInterface;
using System.Windows.Controls;
using System.Windows;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.Composition;
using MiriRa;

namespace  Renravel.UI.View.ViewElementEditor
{
    public class ViewElementPropertyEditorViewModel : PropertyEditorViewModel<IViewElementDefinition>, IViewElementPropertyEditorViewModel
    {
        private readonly ITypeDefinitionService _typeDefinitionService;
        private readonly IViewElementDefinitionService _viewElementDefinitionService;

        public override bool AllowRelationships
        {
            get { return false; }
        }

        public override bool SupportsDefaultValue
        {
            get { return true; }
        }

        /// <summary>
        /// Holds a deferred Select query, so each enumeration, such as the two in
        /// SynchronizeDataTypes, runs the adapter projection again.
        /// </summary>
        private IEnumerable<ITypeDefinition> _viewDataTypes = null;
        protected IEnumerable<ITypeDefinition> ViewDataTypes
        {
            get
            {
                return _viewDataTypes ?? (_viewDataTypes = _viewElementDefinitionService.RetrieveDefinitions(OperatingContext).Select(o => o.CreateTypeDefinitionAdapter(OperatingContext)));
            }
        }


        public ViewElementPropertyEditorViewModel(IPropertyEditorView view, ITypeDefinitionService typeDefinitionService, IViewElementDefinitionService viewElementDefinitionService)
            : base(view)
        {
            _typeDefinitionService = typeDefinitionService;
            _viewElementDefinitionService = viewElementDefinitionService;
        }

        /// <summary>
        /// A new simple property gets its default value entry straight away, but only when
        /// DefaultValue is not empty.
        /// </summary>
        protected override SimpleEntityDefinitionProperty CreateSimpleProperty()
        {
            var property = base.CreateSimpleProperty();
            if (!DefaultValue.IsEmpty())
            {
                ModelDefinition.PropertyDefaultValues.Add(new EntityDefinitionPropertyDefaultValue(ModelDefinition, property, DefaultValue));
            }
            return property;
        }
        /// <summary>
        /// Removes any existing entry for Property first, so the list keeps at most one default per
        /// property; an empty DefaultValue only clears the entry.
        /// </summary>
        protected override void SetDefaultValue()
        {
            if (ModelDefinition.PropertyDefaultValues.Any(o => o.Property.Equals(Property)))
            {
                ModelDefinition.PropertyDefaultValues.RemoveValue(Property);
            }
            if (!DefaultValue.IsEmpty())
            {
                ModelDefinition.PropertyDefaultValues.Add(new EntityDefinitionPropertyDefaultValue(ModelDefinition, Property, DefaultValue));
            }
        }
        /// <summary>
        /// When no entry matches Property, DefaultValue keeps whatever value it already had.
        /// </summary>
        protected override void GetDefaultValue()
        {
            var defaultValue = ModelDefinition.PropertyDefaultValues.FirstOrDefault(o => o.Property.Equals(Property));
            if (defaultValue != null)
            {
                DefaultValue = defaultValue.DefaultValue;
            }
        }

        /// <summary>
        /// Rebuilds DataTypes from scratch and then restores the earlier selection by equality.
        /// </summary>
        protected override void SynchronizeDataTypes()
        {
            var selectedType = SelectedDataType;
            DataTypes.Clear();
            var types = new List<ITypeDefinition>();
            // Both the cast check and the inherited or merged flag must hold before the narrower
            // list of suitable types is used.
            if (Property != null && (Property.IsInherited || Property.IsMerged) && Property is SimpleEntityDefinitionProperty)
            {
                types = (Property as SimpleEntityDefinitionProperty).DetermineSuitableDataTypes(OperatingContext).ToList();
            }
            else
            {
                types.AddRange(ViewDataTypes);
                // Except drops built-in types equal to a view element type, so nothing is listed
                // twice and the view element types come first.
                types.AddRange(_typeDefinitionService.RetrieveDeclarableDataTypes(OperatingContext).Where(typeDefinition => typeDefinition.IsBuiltIn()).Except(ViewDataTypes));
            }
            DataTypes.AddRange(types);
            if (selectedType != null)
            {
                // If the earlier type is no longer offered, SelectedDataType becomes null.
                SelectedDataType = DataTypes.FirstOrDefault(type => type.Equals(selectedType));
            }
        }
    }
}
