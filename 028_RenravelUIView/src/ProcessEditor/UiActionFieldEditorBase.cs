/*
 * Base for the per-kind parameter editors. Each subclass builds a control in Create, adds it to
 * the given panel and binds it through a path that starts with the name of the view model's
 * parameter collection. That name is computed in the constructor once per instance and read
 * through DisplayFieldDataPropertyName.
 */
namespace Renravel.UI.View.ProcessEditor
{
    using System;
    using System.Linq.Expressions;
    using Expression = System.Linq.Expressions.Expression;
    using System.Windows;
    using System.Windows.Controls;
    using Renravel.Common.Utility;
    using MiriRa.BoundedContext;
    using MiriRa.View;

    public abstract class UiActionFieldEditorBase
    {
        private readonly string displayFieldDataPropertyName;

        public abstract UIElement Create(
            IUiActionNodeEditorViewModel viewModel, Panel container, ViewElementUiActionStaticUiParameterInputDefinition uiActionDisplayField, IOperatingContext operatingContext);

        /// <summary>
        /// Defaults to true; subclasses can override it.
        /// </summary>
        public virtual bool IsDisplayed => true;

        protected string DisplayFieldDataPropertyName => this.displayFieldDataPropertyName;

        public void Dispose()
        {
        }

        protected UiActionFieldEditorBase()
        {
            var viewModel = Expression.Parameter(typeof(IUiActionNodeEditorViewModel), "viewModel");
            // Builds viewModel => viewModel.StaticUiActionUiParameters as an expression tree and
            // lets PropertyUtil turn it into the name used in every binding path. If the getter
            // does not exist, GetMethod returns null and Expression.Property throws, so
            // construction fails.
            this.displayFieldDataPropertyName = PropertyUtil.GetNameFor<IUiActionNodeEditorViewModel>(Expression.Lambda<Func<IUiActionNodeEditorViewModel, object>>(
                Expression.Property(
                    viewModel,
                    typeof(IUiActionNodeEditorViewModel).GetMethod("get_StaticUiActionUiParameters")),
                viewModel));
        }
    }
}
