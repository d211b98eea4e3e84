/*
 * Adapts the generic property editor to query-service definitions. Relationships and countable
 * changes are turned off, and the data-type choices are limited to a fixed list of six types. That
 * list is created once per instance and reused whenever the data types are synchronized. The
 * current selection is carried across each refresh.
 */
namespace Renravel.UI.View.QueryServiceEditor.PropertyEditor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using EntityEditor;
    using MiriRa.Entity;
    using MiriRa.QueryService;
    using MiriRa.TypeDefinition;

    /// <summary>The view model interacting with the <see cref="IQueryServicePropertyEditorView" />.</summary>
    public class QueryServicePropertyEditorViewModel : PropertyEditorViewModel<IQueryServiceDefinition>, IQueryServicePropertyEditorViewModel
    {
        public override bool AllowRelationships => false;

        public override bool IsCountableChangeAllowed => false;

        /// <summary>
        /// Backing field for the lazily created allowed-type list. It stays null until
        /// AllowedDataTypes is first read.
        /// </summary>
        private IEnumerable<ITypeDefinition> _allowedDataTypes;

        /// <summary>Initializes a new instance of the <see cref="QueryServicePropertyEditorViewModel" /> class.</summary>
        /// <param name="view">The view.</param>
        public QueryServicePropertyEditorViewModel(IPropertyEditorView view)
            : base(view)
        {
        }

        /// <summary>
        /// The list is built on first access and cached, so later synchronizations reuse the same
        /// type instances.
        /// </summary>
        protected IEnumerable<ITypeDefinition> AllowedDataTypes => _allowedDataTypes ?? (_allowedDataTypes = CreateAllowedDataTypes());

        protected override void SynchronizeDataTypes()
        {
            // The selection is captured before the list is cleared so it can be restored
            // afterwards.
            var currentSelectedDataType = SelectedDataType;

            DataTypes.Clear();
            DataTypes.AddRange(AllowedDataTypes);

            if (currentSelectedDataType != null)
            {
                // Reselection matches by Equals, not by reference. If no allowed type equals the
                // old selection, FirstOrDefault returns null and the selection is cleared.
                SelectedDataType = DataTypes.FirstOrDefault(type => type.Equals(currentSelectedDataType));
            }
        }

        private IEnumerable<ITypeDefinition> CreateAllowedDataTypes()
        {
            return new List<ITypeDefinition>
            {
                new IntegerTypeDefinition(),
                new DecimalTypeDefinition(),
                new DateTypeDefinition(),
                new CurrencyTypeDefinition(),
                new TextTypeDefinition(),
                new SecuredTextTypeDefinition()
            };
        }
    }
}
