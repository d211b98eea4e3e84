/*
 * Maps an editor type name such as "TextBox" to a field-editor class found by reflection and
 * instantiates it. The static constructor scans this assembly once, keying every type whose name
 * ends in "EnvironmentEditorFieldEditor" by its simple name. Create appends that suffix to its
 * argument and activates the match. Each editor builds a WPF element, adds it to the given panel
 * and binds it to one entry of the view model's WebConfigParameters, whose property name the base
 * class resolves through an expression tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using MiriRa.BoundedContext;
using Renravel.Common.Configuration;
using Renravel.UI.Common.UserControls;
using System.Linq.Expressions;
using System.Windows.Controls;

namespace Renravel.UI.View.DeploymentEnvironments
{
    public static class EnvironmentEditorFieldEditorFactory
    {
        #region Constructors

        /// <summary>
        /// Runs once, before the first Create. ToDictionary throws if two such types share a simple
        /// name, and the type initializer then fails.
        /// </summary>
        static EnvironmentEditorFieldEditorFactory()
        {
            _typeCache = typeof(EnvironmentEditorFieldEditorFactory).Assembly.GetTypes()
                .Where(type => type.Name.EndsWith("EnvironmentEditorFieldEditor"))
                .ToDictionary(entry => entry.Name, entry => entry);
        }

        #endregion

        #region Public Methods

        public static EnvironmentEditorFieldEditorBase Create(string editorTypeName)
        {
            try
            {
                Type type;
                // For example, "TextBox" becomes "TextBoxEnvironmentEditorFieldEditor". Lookup
                // uses the dictionary's default ordinal, case-sensitive string comparison.
                if (_typeCache.TryGetValue($"{editorTypeName}EnvironmentEditorFieldEditor", out type))
                {
                    // The matched type needs a public parameterless constructor and must derive
                    // from EnvironmentEditorFieldEditorBase, or the cast throws.
                    return (EnvironmentEditorFieldEditorBase)Activator.CreateInstance(type);
                }
                // An unknown name yields null, not an exception, so callers must check the result.
                return null;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating a ViewElementWebConfig field editor [{0}]", editorTypeName);
                // A bare throw rethrows after logging and keeps the original stack trace.
                throw;
            }
        }
        #endregion


        private static readonly Dictionary<string, Type> _typeCache;
    }

    /// <summary>
    /// Reached only through the factory's reflection lookup, under the name "TextBox".
    /// </summary>
    [Renravel.Common.Attribute.UsedImplicitly]
    public class TextBoxEnvironmentEditorFieldEditor : EnvironmentEditorFieldEditorBase
    {
        /// <summary>
        /// The element is added to the container before it is returned. OperatingContext is cast
        /// with as, so it is null when the view model's context is not a Context.
        /// </summary>
        public override System.Windows.UIElement Create(IEnvironmentEditorViewModel viewModel, Panel container, EnvironmentWebConfigParameter displayField, IOperatingContext operatingContext)
        {
            var editor = new RenravelNodeTextBox
            {
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                OperatingContext = viewModel.OperatingContext as MiriRa.BoundedContext.Context,
            };

            BindEditorTextPropertyToViewModel(editor, viewModel, displayField);

            container.Children.Add(editor);
            return editor;
        }

        /// <summary>
        /// displayField must be one of the values in viewModel.WebConfigParameters; otherwise First
        /// throws InvalidOperationException.
        /// </summary>
        protected void BindEditorTextPropertyToViewModel(RenravelNodeTextBox editor, IEnvironmentEditorViewModel viewModel, EnvironmentWebConfigParameter displayField)
        {
            // The watermark wording depends only on IsValueRequired.
            if(displayField.IsValueRequired)
            {
                editor.WatermarkText = $"The view element {displayField.UsedByViewElementName} requires this value.";
            }
            else
            {
                editor.WatermarkText = $"The view element {displayField.UsedByViewElementName} may require this value.";
            }

            // Path indexes the WebConfigParameters collection by this entry's key, e.g.
            // "WebConfigParameters[ApiKey].ParameterValue", and binds to that entry's value.
            System.Windows.Data.BindingOperations.SetBinding(
                editor,
                RenravelNodeTextBox.TextProperty,
                new System.Windows.Data.Binding
                {
                    Source = viewModel,
                    Path = new System.Windows.PropertyPath($"{DisplayFieldDataPropertyName}[{viewModel.WebConfigParameters.First(entry => entry.Value == displayField).Key}].{nameof(EnvironmentWebConfigParameter.ParameterValue)}")
                });
        }

    }

    /// <summary>
    /// Base for reflected field editors; subclasses supply Create and may hide themselves through
    /// IsDisplayed.
    /// </summary>
    public abstract class EnvironmentEditorFieldEditorBase
    {
        #region Constructors

        /// <summary>
        /// Builds the expression viewModel =&gt; viewModel.WebConfigParameters from the getter and
        /// passes it to PropertyUtil.GetNameFor, whose result becomes DisplayFieldDataPropertyName.
        /// Each editor instance repeats this work.
        /// </summary>
        protected EnvironmentEditorFieldEditorBase()
        {
            ParameterExpression viewModelArg = Expression.Parameter(typeof(IEnvironmentEditorViewModel), "viewModel");
            _displayFieldDataProperty = PropertyUtil.GetNameFor<IEnvironmentEditorViewModel>(
                Expression.Lambda<Func<IEnvironmentEditorViewModel, object>>(
                    Expression.Property(viewModelArg, typeof(IEnvironmentEditorViewModel).GetMethod("get_WebConfigParameters")
                    ),
                    viewModelArg));
        }

        #endregion

        #region Abstract Methods

        public abstract System.Windows.UIElement Create(IEnvironmentEditorViewModel viewModel, Panel container, EnvironmentWebConfigParameter displayField, IOperatingContext operatingContext);

        #endregion

        /// <summary>
        /// Defaults to true; subclasses can override it to hide their field.
        /// </summary>
        public virtual bool IsDisplayed{ get { return true;} }

        #region Protected Properties

        protected string DisplayFieldDataPropertyName
        {
            get { return _displayFieldDataProperty; }
        }
        private readonly string _displayFieldDataProperty;

        #endregion

        #region Public Methods

        public void Dispose()
        {
        }

        #endregion
    }
}
