namespace Renravel.UI.Common.UserControls;

using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using MiriRa.BoundedContext;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

using Prism.Commands;

/// <summary>
/// Represents a Condition Builder specific to Renravel.
/// </summary>
public class RenravelConditionBuilder : Control
{
    #region Public Dependency Properties

    /// <summary>
    /// Identifies the <see cref="ConditionsProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ConditionsProperty = DependencyProperty.Register(
        "Conditions",
        typeof(ObservableCollection<BooleanConditionData>),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="ContextDataProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ContextDataProperty = DependencyProperty.Register(
        "ContextData",
        typeof(IVariableDefinitionCollection),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="ContextProviderTypeDefinitionProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ContextProviderTypeDefinitionProperty = DependencyProperty.Register(
        "ContextProviderTypeDefinition",
        typeof(ITypeDefinition),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="CurrentConditionProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty CurrentConditionProperty = DependencyProperty.Register(
        "CurrentCondition",
        typeof(BooleanConditionData),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="DeleteConditionCommandProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty DeleteConditionCommandProperty = DependencyProperty.Register(
        "DeleteConditionCommand",
        typeof(DelegateCommand<BooleanConditionData>),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="EditConditionCommandProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty EditConditionCommandProperty = DependencyProperty.Register(
        "EditConditionCommand",
        typeof(DelegateCommand<BooleanConditionData>),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="HeaderProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
        "Header",
        typeof(object),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="IsConditionEditorCollapsedProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty IsConditionEditorCollapsedProperty = DependencyProperty.Register(
        "IsConditionEditorCollapsed",
        typeof(bool),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="IsConditionEditorVisibleProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty IsConditionEditorVisibleProperty = DependencyProperty.Register(
        "IsConditionEditorVisible",
        typeof(bool),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="IsLeftExpressionForLookupProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty IsLeftExpressionForLookupProperty = DependencyProperty.Register(
        "IsLeftExpressionForLookup",
        typeof(bool),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="LeftHandContextDataProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty LeftHandContextDataProperty = DependencyProperty.Register(
        "LeftHandContextData",
        typeof(IVariableDefinitionCollection),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="OperatingContextProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty OperatingContextProperty = DependencyProperty.Register(
        "OperatingContext",
        typeof(IOperatingContext),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(null));

    /// <summary>
    /// Identifies the <see cref="ShowTypeCheckOptionsProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty ShowTypeCheckOptionsProperty = DependencyProperty.Register(
        "ShowTypeCheckOptions",
        typeof(bool),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(false));

    /// <summary>
    /// Identifies the <see cref="TypeCheckLeftHandWatermarkTextProperty" /> dependency property.
    /// </summary>
    public static readonly DependencyProperty TypeCheckLeftHandWatermarkTextProperty = DependencyProperty.Register(
        "TypeCheckLeftHandWatermarkText",
        typeof(string),
        typeof(RenravelConditionBuilder),
        new PropertyMetadata(null));

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets the delete condition command.
    /// </summary>
    public DelegateCommand<BooleanConditionData> DeleteConditionCommand
    {
        get => (DelegateCommand<BooleanConditionData>)GetValue(DeleteConditionCommandProperty);

        set => SetValue(DeleteConditionCommandProperty, value);
    }

    /// <summary>
    /// Gets or sets the edit condition command.
    /// </summary>
    public DelegateCommand<BooleanConditionData> EditConditionCommand
    {
        get => (DelegateCommand<BooleanConditionData>)GetValue(EditConditionCommandProperty);

        set => SetValue(EditConditionCommandProperty, value);
    }

    /// <summary>
    /// Gets or sets the <see cref="ITypeDefinition" /> that provides the context.
    /// </summary>
    public ITypeDefinition ContextProviderTypeDefinition
    {
        get => (ITypeDefinition)GetValue(ContextProviderTypeDefinitionProperty);

        set => SetValue(ContextProviderTypeDefinitionProperty, value);
    }

    /// <summary>
    /// Gets or sets the operating context.
    /// </summary>
    public IOperatingContext OperatingContext
    {
        get => (IOperatingContext)GetValue(OperatingContextProperty);

        set => SetValue(OperatingContextProperty, value);
    }

    /// <summary>
    /// Gets or sets the watermark text for the left hand Expression editor during a Type Check condition.
    /// </summary>
    public string TypeCheckLeftHandWatermarkText
    {
        get => (string)GetValue(TypeCheckLeftHandWatermarkTextProperty);

        set => SetValue(TypeCheckLeftHandWatermarkTextProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether to show the Type Check options.
    /// </summary>
    public bool ShowTypeCheckOptions
    {
        get => (bool)GetValue(ShowTypeCheckOptionsProperty);

        set => SetValue(ShowTypeCheckOptionsProperty, value);
    }

    /// <summary>
    /// Gets or sets the conditions that make up the rule.
    /// </summary>
    public ObservableCollection<BooleanConditionData> Conditions
    {
        // The collection is assigned, not created, by this control: it stays null until a caller
        // binds or sets one.
        get => (ObservableCollection<BooleanConditionData>)GetValue(ConditionsProperty);

        set => SetValue(ConditionsProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the Boolean Expression Editor is visible.
    /// </summary>
    public bool IsConditionEditorVisible
    {
        get => (bool)GetValue(IsConditionEditorVisibleProperty);

        set => SetValue(IsConditionEditorVisibleProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the Boolean Expression Editor is collapsed.
    /// </summary>
    public bool IsConditionEditorCollapsed
    {
        get => (bool)GetValue(IsConditionEditorCollapsedProperty);

        set => SetValue(IsConditionEditorCollapsedProperty, value);
    }

    /// <summary>
    /// Gets or sets the context data for the right hand context data.
    /// </summary>
    public IVariableDefinitionCollection ContextData
    {
        get => (IVariableDefinitionCollection)GetValue(ContextDataProperty);

        set => SetValue(ContextDataProperty, value);
    }

    /// <summary>
    /// Gets or sets the context data for the left hand context data.
    /// </summary>
    public IVariableDefinitionCollection LeftHandContextData
    {
        get => (IVariableDefinitionCollection)GetValue(LeftHandContextDataProperty);

        set => SetValue(LeftHandContextDataProperty, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the left hand expression that we are creating is for
    /// creating a Lookup Expression or not.
    /// </summary>
    public bool IsLeftExpressionForLookup
    {
        // Unlike the other accessors, this one converts rather than casts, so an unset or
        // non-boolean stored value still yields a bool instead of throwing an invalid cast.
        get => Convert.ToBoolean(GetValue(IsLeftExpressionForLookupProperty));

        set => SetValue(IsLeftExpressionForLookupProperty, value);
    }

    /// <summary>
    /// Gets or sets the current condition being edited.
    /// </summary>
    public BooleanConditionData CurrentCondition
    {
        // Holds the condition currently open for editing; null when no condition is selected.
        get => (BooleanConditionData)GetValue(CurrentConditionProperty);
        
        set => SetValue(CurrentConditionProperty, value);
    }

    /// <summary>
    /// Gets or sets the <see cref="RenravelConditionBuilder"/> header.
    /// </summary>
    public object Header
    {
        get => GetValue(HeaderProperty);
        
        set => SetValue(HeaderProperty, value);
    }

    #endregion
    
    /// <summary>
    /// Handles the <see cref="FrameworkElement.Loaded"/> event on the <see cref="RenravelConditionBuilder"/>.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="e">The EventArgs</param>
    private void RenravelConditionBuilder_Loaded(object sender, EventArgs e)
    {
        // The template part is looked up by the name "ExpressionEditor"; if the template has no
        // such part or it is another type, the lookup yields null and nothing is rebound.
        var expressionEditor = GetTemplateChild("ExpressionEditor") as BooleanExpressionEditor;

        // Both binding lookups return null when the property was set directly or left unset, so
        // only data-bound values take part in the fallback below.
        var leftHandContextDataBinding = GetBindingExpression(LeftHandContextDataProperty);
        var contextDataBinding = GetBindingExpression(ContextDataProperty);

        // ReSharper disable once ConvertIfStatementToSwitchStatement
        if (expressionEditor != null && contextDataBinding != null && leftHandContextDataBinding == null)
        {
            // When only ContextData is bound, the editor's left-hand context is bound to that same
            // binding, so both sides of a condition draw on one source. An explicit
            // LeftHandContextData binding always wins and is left alone.
            expressionEditor.SetBinding(BooleanExpressionEditor.LeftHandContextDataProperty, contextDataBinding.ParentBinding);
        }
    }

    /// <summary>
    /// Prepares context for static construction.
    /// </summary>
    static RenravelConditionBuilder()
    {
    }

    /// <summary>
    /// Prepares context for instance construction.
    /// </summary>
    public RenravelConditionBuilder()
    {
        // The fallback binding needs the applied template, so it waits for Loaded. Loaded can fire
        // more than once when the control is re-added to a tree, and each time the binding is set
        // again.
        Loaded += RenravelConditionBuilder_Loaded;
    }
}
