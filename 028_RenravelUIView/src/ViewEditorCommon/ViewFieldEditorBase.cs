using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.View;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// This is the base class for the other ViewFieldEditorBase classes, which manage the editing of field display styles
    /// in the Renravel designer.
    /// </summary>
    /// <remarks>
    /// The two primary functions of implemented classes are to provide a display control and to associate any
    /// additional data with the main view entity.
    /// </remarks>
    public abstract class ViewFieldEditorBase
    {
        private readonly string displayFieldName;

        public abstract UIElement Create(IViewElementPropertiesEditorViewModel viewModel, Panel container,
            ViewElementDisplayField viewElementDisplayField, IOperatingContext operatingContext);

        public virtual bool IsDisplayed => true;

        /// <summary>
        /// Name of the view model's value collection, used as the first segment of binding paths.
        /// </summary>
        protected string DisplayFieldDataPropertyName => displayFieldName;

        /// <summary>
        /// Has no effect; there are no resources to release.
        /// </summary>
        public void Dispose()
        {
        }

        protected ViewFieldEditorBase()
        {
            // The name comes from a lambda rather than a literal so renaming the property keeps
            // the binding paths correct.
            Expression<Func<IViewElementPropertiesEditorViewModel, object>> expression =
                viewModel => viewModel.DisplayFieldValueCollection;

            this.displayFieldName = PropertyUtil.GetNameFor(expression);
        }
    }
}
