using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.ServiceLocation;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.View
{
    /// <summary>
    /// A named layout region of a view definition. Its display fields come from the view element
    /// found by RegionName, and its diagram holds the elements placed in the region; both are
    /// created lazily on first read.
    /// </summary>
    public class ViewDefinitionRegion : IViewElementFieldValueProvider
    {
        #region Private Fields
        /// <summary>
        /// Stays null until DisplayFieldValues is first read or assigned, so the field schema is
        /// only looked up when needed.
        /// </summary>
        private FieldValueCollection m_DisplayFieldValues;
        private ViewDiagramModel m_ViewDiagramModel;
        #endregion

        #region Constructor

        /// <summary>
        ///     Contructor
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewDefinitionRegion(IModelDefinition ownerModelDefinition, string regionName)
            : this(ownerModelDefinition, regionName, false)
        {
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewDefinitionRegion(IModelDefinition ownerModelDefinition, string regionName, bool isRequired)
        {
            // The owner and region name are fixed here because the lazily built diagram model is
            // created from these two values.
            OwnerModelDefinition = ownerModelDefinition;
            RegionName = regionName;
            IsRequired = isRequired;
        }

        #endregion

        #region Public Interface IViewElementFieldValueProvider

        /// <summary>
        ///     Retrieves the dependencies of the view definition region by asking the all field editor mappers to retrive
        ///     dependencies from the region, field, or contained view element pack field value providers.
        /// </summary>
        /// <returns>The dependencies of the view definition region.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IModelDefinition> RetrieveDependencies()
        {
            try
            {
                // A set, so a model referenced by several fields or nested elements is reported
                // only once.
                var dependencyCollection = new HashSet<IModelDefinition>();

                // Get all model dependencies from all display fields
                foreach (var displayField in DisplayFieldDetails)
                {
                    // The mapper factory is asked again for each field because the editor type
                    // decides how that field's value holds its references.
                    var currentEditor = ServiceFactory.Current.GetSingleton<IViewFieldEditorPropertyMapperFactory>()
                        .Create(displayField.EditorType);

                    // The region itself is passed so the mapper can read this field's value from
                    // DisplayFieldValues.
                    dependencyCollection.AddRange(currentEditor.RetrieveDependencies(this, displayField));
                }

                // Get all model dependencies from all field value providers contained in the model elements within the region
                foreach (var dependency in ViewDiagramModel.ViewDiagramNodes.OfType<IViewElementFieldValueProvider>())
                {
                    // Nested elements report their own references, so dependencies are gathered
                    // from the whole region and not only its own fields.
                    dependencyCollection.AddRange(dependency.RetrieveDependencies());
                }

                // The result is never null; a region with no fields and no nodes returns an empty
                // set.
                return dependencyCollection;
            }
            catch (Exception ex)
            {
                // The exception is logged with this region's name and then rethrown unchanged, so
                // callers still see the original failure.
                ExceptionLogger.LogException(ex, "retrieving dependencies for [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Uses the system model mapper to request the dependency to be removed from the view definition region.
        /// </summary>
        /// <param name="dependency">The dependency to be removed.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveDependency(IModelDefinition dependency)
        {
            try
            {
                // Remove references from all display fields
                foreach (var displayField in DisplayFieldDetails)
                {
                    var currentEditor = ServiceFactory.Current.GetSingleton<IViewFieldEditorPropertyMapperFactory>()
                        .Create(displayField.EditorType);

                    // Each field mapper removes the reference from its own field value; fields
                    // that do not refer to the dependency are expected to be left as they are.
                    currentEditor.RemoveDependency(this, displayField, dependency);
                }

                // Remove references from all field value providers contained within the model elements in the region
                foreach (var fieldValueProvider in
                    ViewDiagramModel.ViewDiagramNodes.OfType<IViewElementFieldValueProvider>())
                {
                    // Removal goes through every nested provider, so no reference is left behind
                    // inside contained elements.
                    fieldValueProvider.RemoveDependency(dependency);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing dependency [{0}] from [{1}]", dependency, this);
                throw;
            }
        }

        /// <summary>
        ///     Gets the field value providers contained in the element pack.
        /// </summary>
        /// <param name="includeElementPackContents">Indicates whether to include container element pack contents</param>
        /// <returns>The field value providers contained in the element pack.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IViewElementFieldValueProvider> RetrieveFieldValueProviders(bool includeElementPackContents)
        {
            try
            {
                // Reading ViewDiagramModel here creates an empty diagram when none has been set,
                // so this never fails on a null model.
                return ViewDiagramModel.RetrieveFieldValueProviders(includeElementPackContents);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieves the field value providers contained within [{0}]", this);
                throw;
            }
        }

        #endregion

        #region Public Interface

        /// <summary>
        ///     Creates a clone of this view definition region.
        /// </summary>
        /// <returns>The cloned information of the view definition region.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewDefinitionRegion Clone()
        {
            try
            {
                // Owner, name and required flag are shared, while the diagram and field values are
                // cloned, so edits to the copy stay out of the original's contents. Reading both
                // properties also creates them on the source if they were not set yet.
                return new ViewDefinitionRegion(OwnerModelDefinition, RegionName, IsRequired)
                {
                    ViewDiagramModel = ViewDiagramModel.Clone(),
                    DisplayFieldValues = DisplayFieldValues.Clone()
                };
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating a clone of view definition region [{0}]", this);
                throw;
            }
        }

        /// <summary>
        ///     Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return string.Format("RegionName: {0}", RegionName);
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the view element this definition region represents.
        /// </summary>
        public IViewElementDefinition ViewElement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The lookup happens on every read, so it reflects the current element definitions
                // and can return null when no element has this name.
                return ViewElementDefinitionService.Current.FindByName(RegionName);
            }
        }

        /// <summary>
        ///     Gets the name of the view definition region.
        /// </summary>
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Returns an empty string when there is no "Name" field value, because
                // Convert.ToString turns null into an empty string.
                return Convert.ToString(DisplayFieldValues["Name"].IfNotNull(propertyValueCollection =>
                    propertyValueCollection["Text"]));
            }
        }

        /// <summary>
        ///     Gets or sets the view diagram model.
        /// </summary>
        public ViewDiagramModel ViewDiagramModel
        {
            // Lazily creates an empty diagram bound to the owner and region name, so callers never
            // get null unless null was assigned.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_ViewDiagramModel ?? (m_ViewDiagramModel = new ViewDiagramModel(OwnerModelDefinition, RegionName)); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_ViewDiagramModel = value; }
        }

        public IModelDefinition OwnerModelDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public string RegionName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public bool IsRequired
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        ///     Gets the view element display field details.
        /// </summary>
        public IEnumerable<ViewElementDisplayField> DisplayFieldDetails
        {
            // Throws if ViewElement finds no element for RegionName, and every path that touches
            // display fields goes through here.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ViewElement.DisplayFieldDetails; }
        }

        /// <summary>
        ///     Gets or sets the display fields.
        /// </summary>
        public FieldValueCollection DisplayFieldValues
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The default collection is built from the current field details; the snapshot is
                // taken once, so later schema changes do not change it.
                return m_DisplayFieldValues ??
                       (m_DisplayFieldValues = new FieldValueCollection(DisplayFieldDetails.ToList()));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_DisplayFieldValues = value; }
        }
        #endregion
    }
}
