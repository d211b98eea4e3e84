namespace Renravel.UI.Common.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using MiriRa.BoundedContext;
    using MiriRa.Expression;
    using MiriRa.TypeDefinition;
    using MiriRa.VariableDefinition;

    /// <summary>
    /// Boolean expression editor control.
    /// </summary>
    public class BooleanExpressionEditor : System.Windows.Controls.Control
    {
        #region Fields

        /// <summary>
        /// The DP for AvailableTypeDefinitions
        /// </summary>
        public static readonly System.Windows.DependencyProperty AvailableTypeDefinitionsProperty = GetAvailableTypeDefinitionsPropertyKey().DependencyProperty;

        /// <summary>
        /// The DP for ContextData
        /// </summary>
        public static readonly System.Windows.DependencyProperty ContextDataProperty = System.Windows.DependencyProperty.Register("ContextData", typeof(object), typeof(BooleanExpressionEditor));

        /// <summary>
        /// The DP for ContextProviderTypeDefinition
        /// </summary>
        public static readonly System.Windows.DependencyProperty ContextProviderTypeDefinitionProperty = System.Windows.DependencyProperty.Register(
            "ContextProviderTypeDefinition",
            typeof(ITypeDefinition),
            typeof(BooleanExpressionEditor),
            new PropertyMetadata(null, OnLeftHandContextChanged));

        /// <summary>
        /// The DP for IsBinaryOperatorSelected.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsBinaryOperatorSelectedProperty = System.Windows.DependencyProperty.Register(
            "IsBinaryOperatorSelected",
            typeof(bool),
            typeof(BooleanExpressionEditor),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// The DP for IsErrorOperatorSelected.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsErrorOperatorSelectedProperty = System.Windows.DependencyProperty.Register(
            "IsErrorOperatorSelected",
            typeof(bool),
            typeof(BooleanExpressionEditor),
            new PropertyMetadata(false));

        /// <summary>
        /// The DP for IsLeftExpressionForLookup.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsLeftExpressionForLookupProperty = System.Windows.DependencyProperty.Register(
            "IsLeftExpressionForLookup",
            typeof(bool),
            typeof(BooleanExpressionEditor),
            new PropertyMetadata(false));

        /// <summary>
        /// The DP for IsLoopOperatorSelected.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsLoopOperatorSelectedProperty = System.Windows.DependencyProperty.Register(
            "IsLoopOperatorSelected",
            typeof(bool),
            typeof(BooleanExpressionEditor),
            new PropertyMetadata(false));

        /// <summary>
        /// The DP for IsOptional.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsOptionalProperty = System.Windows.DependencyProperty.Register(
            "IsOptional",
            typeof(bool),
            typeof(BooleanExpressionEditor),
            new PropertyMetadata(false));

        /// <summary>
        /// The DP for IsRightHandSideAnimationEnabled.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsRightHandSideAnimationEnabledProperty = System.Windows.DependencyProperty.Register(
            "IsRightHandSideAnimationEnabled",
            typeof(bool),
            typeof(BooleanExpressionEditor),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The DP for LeftHandContextData
        /// </summary>
        public static readonly System.Windows.DependencyProperty LeftHandContextDataProperty = System.Windows.DependencyProperty.Register("LeftHandContextData", typeof(object), typeof(BooleanExpressionEditor));

        /// <summary>
        /// The DP for LeftHandExpression
        /// </summary>
        public static readonly System.Windows.DependencyProperty LeftHandExpressionProperty = System.Windows.DependencyProperty.Register(
            "LeftHandExpression",
            typeof(string),
            typeof(BooleanExpressionEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLeftHandContextChanged));

        /// <summary>
        /// The DP for LeftHandExpressionWatermark.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LeftHandExpressionWatermarkProperty = GetLeftHandExpressionWatermarkPropertyKey().DependencyProperty;

        /// <summary>
        /// The DP for OperatingContext
        /// </summary>
        public static readonly System.Windows.DependencyProperty OperatingContextProperty = System.Windows.DependencyProperty.Register("OperatingContext", typeof(IOperatingContext), typeof(BooleanExpressionEditor));

        /// <summary>
        /// The DP for OperatorType.
        /// </summary>
        public static readonly System.Windows.DependencyProperty OperatorTypeProperty = System.Windows.DependencyProperty.Register(
            "OperatorType",
            typeof(BooleanOperatorType),
            typeof(BooleanExpressionEditor),
            new FrameworkPropertyMetadata(BooleanOperatorType.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnOperatorTypeChanged));

        /// <summary>
        /// The DP for RightHandExpression.
        /// </summary>
        public static readonly System.Windows.DependencyProperty RightHandExpressionProperty = System.Windows.DependencyProperty.Register(
            "RightHandExpression",
            typeof(string),
            typeof(BooleanExpressionEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The DP for SelectedTypeDefinition
        /// </summary>
        public static readonly System.Windows.DependencyProperty SelectedTypeDefinitionProperty = System.Windows.DependencyProperty.Register(
            "SelectedTypeDefinition",
            typeof(ITypeDefinition),
            typeof(BooleanExpressionEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The DP for ShowErrorOptions.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShowErrorOptionsProperty = System.Windows.DependencyProperty.Register(
            "ShowErrorOptions",
            typeof(bool),
            typeof(BooleanExpressionEditor),
            new PropertyMetadata(false));

        /// <summary>
        /// The DP for ShowLoopOptions.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShowLoopOptionsProperty = System.Windows.DependencyProperty.Register(
            "ShowLoopOptions",
            typeof(bool),
            typeof(BooleanExpressionEditor),
            new PropertyMetadata(false));

        /// <summary>
        /// The DP for ShowTypeCheckOptions.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShowTypeCheckOptionsProperty = System.Windows.DependencyProperty.Register(
            "ShowTypeCheckOptions",
            typeof(bool),
            typeof(BooleanExpressionEditor),
            new PropertyMetadata(false));

        /// <summary>
        /// The DP for ShowTypeChooser.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShowTypeChooserProperty = GetShowTypeChooserPropertyKey().DependencyProperty;

        /// <summary>
        /// The DP for TypeCheckLeftHandWatermarkText.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TypeCheckLeftHandWatermarkTextProperty = System.Windows.DependencyProperty.Register(
            "TypeCheckLeftHandWatermarkText",
            typeof(string),
            typeof(BooleanExpressionEditor),
            new PropertyMetadata(null));

        /// <summary>
        /// Property key.
        /// </summary>
        private static System.Windows.DependencyPropertyKey AvailableTypeDefinitionsPropertyKey;

        /// <summary>
        /// Dependency property key
        /// </summary>
        private static System.Windows.DependencyPropertyKey LeftHandExpressionWatermarkPropertyKey;

        /// <summary>
        /// Dependency property key
        /// </summary>
        private static System.Windows.DependencyPropertyKey ShowTypeChooserPropertyKey;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the operating context.
        /// </summary>
        /// <value>The operating context.</value>
        public IOperatingContext OperatingContext
        {
            get
            {
                return (IOperatingContext)this.GetValue(OperatingContextProperty);
            }

            set
            {
                this.SetValue(OperatingContextProperty, value);
            }
        }

        /// <summary>
        /// Gets the type definitions.
        /// </summary>
        /// <value>The type definitions.</value>
        public IEnumerable<ITypeDefinition> AvailableTypeDefinitions
        {
            get
            {
                return (IEnumerable<ITypeDefinition>)this.GetValue(AvailableTypeDefinitionsProperty);
            }

            private set
            {
                // The setter goes through the private key because the property is read-only to
                // callers outside this class.
                this.SetValue(GetAvailableTypeDefinitionsPropertyKey(), value);
            }
        }

        /// <summary>
        /// Gets or sets the left hand type definition when a type check is enabled.
        /// </summary>
        /// <value>The left hand type definition when a type check is enabled.</value>
        public ITypeDefinition ContextProviderTypeDefinition
        {
            get
            {
                return (ITypeDefinition)this.GetValue(ContextProviderTypeDefinitionProperty);
            }

            set
            {
                this.SetValue(ContextProviderTypeDefinitionProperty, value);
            }
        }

        /// <summary>
        /// Gets the left hand expression watermark text.
        /// </summary>
        public string LeftHandExpressionWatermark
        {
            get
            {
                return (string)this.GetValue(LeftHandExpressionWatermarkProperty);
            }

            private set
            {
                // Set only by OnOperatorTypeChanged through the read-only key.
                this.SetValue(GetLeftHandExpressionWatermarkPropertyKey(), value);
            }
        }

        /// <summary>
        /// Gets or sets the watermark text shown on the left hand expression when a type check operator is selected.
        /// </summary>
        public string TypeCheckLeftHandWatermarkText
        {
            get
            {
                return (string)this.GetValue(TypeCheckLeftHandWatermarkTextProperty);
            }

            set
            {
                this.SetValue(TypeCheckLeftHandWatermarkTextProperty, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [show type chooser].
        /// </summary>
        /// <value><c>true</c> if [show type chooser]; otherwise, <c>false</c>.</value>
        public bool ShowTypeChooser
        {
            get
            {
                return (bool)this.GetValue(ShowTypeChooserProperty);
            }

            private set
            {
                // Set only by OnOperatorTypeChanged. It is true exactly when OperatorType is IsA
                // or Is.
                this.SetValue(GetShowTypeChooserPropertyKey(), value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the type check options are shown.
        /// </summary>
        public bool ShowTypeCheckOptions
        {
            get
            {
                return (bool)this.GetValue(ShowTypeCheckOptionsProperty);
            }

            set
            {
                this.SetValue(ShowTypeCheckOptionsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the selected type definition.
        /// </summary>
        /// <value>The type of the selected type definition.</value>
        public ITypeDefinition SelectedTypeDefinition
        {
            get
            {
                return (ITypeDefinition)this.GetValue(SelectedTypeDefinitionProperty);
            }

            set
            {
                this.SetValue(SelectedTypeDefinitionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the error options should be shown.
        /// </summary>
        public bool ShowErrorOptions
        {
            get
            {
                return (bool)this.GetValue(ShowErrorOptionsProperty);
            }

            set
            {
                this.SetValue(ShowErrorOptionsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the loop options should be shown.
        /// </summary>
        public bool ShowLoopOptions
        {
            get
            {
                return (bool)this.GetValue(ShowLoopOptionsProperty);
            }

            set
            {
                this.SetValue(ShowLoopOptionsProperty, value);
            }
        }

        /// <summary>
        /// Is loop operator selected.
        /// </summary>
        public bool IsLoopOperatorSelected
        {
            get
            {
                return (bool)this.GetValue(IsLoopOperatorSelectedProperty);
            }

            set
            {
                this.SetValue(IsLoopOperatorSelectedProperty, value);
            }
        }

        /// <summary>
        /// Is error operator selected.
        /// </summary>
        public bool IsErrorOperatorSelected
        {
            get
            {
                return (bool)this.GetValue(IsErrorOperatorSelectedProperty);
            }

            set
            {
                this.SetValue(IsErrorOperatorSelectedProperty, value);
            }
        }

        /// <summary>
        /// Is binary operator selected.
        /// </summary>
        public bool IsBinaryOperatorSelected
        {
            get
            {
                return (bool)this.GetValue(IsBinaryOperatorSelectedProperty);
            }

            set
            {
                this.SetValue(IsBinaryOperatorSelectedProperty, value);
            }
        }

        /// <summary>
        /// Is missing check opreator selected.
        /// </summary>
        public bool IsOptional
        {
            get
            {
                return (bool)this.GetValue(IsOptionalProperty);
            }

            set
            {
                this.SetValue(IsOptionalProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the left hand side text of the expression.
        /// </summary>
        public string LeftHandExpression
        {
            get
            {
                return (string)this.GetValue(LeftHandExpressionProperty);
            }

            set
            {
                this.SetValue(LeftHandExpressionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the right hand side text of the expression.
        /// </summary>
        public string RightHandExpression
        {
            get
            {
                return (string)this.GetValue(RightHandExpressionProperty);
            }

            set
            {
                this.SetValue(RightHandExpressionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the operator.
        /// </summary>
        /// <value>The type of the operator.</value>
        public BooleanOperatorType OperatorType
        {
            get
            {
                return (BooleanOperatorType)this.GetValue(OperatorTypeProperty);
            }

            set
            {
                this.SetValue(OperatorTypeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [is right hand side animation enabled].
        /// </summary>
        /// <value><c>true</c> if [is right hand side animation enabled]; otherwise, <c>false</c>.</value>
        public bool IsRightHandSideAnimationEnabled
        {
            get
            {
                return (bool)this.GetValue(IsRightHandSideAnimationEnabledProperty);
            }

            set
            {
                this.SetValue(IsRightHandSideAnimationEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the context data.
        /// </summary>
        public object ContextData
        {
            get
            {
                return this.GetValue(ContextDataProperty);
            }

            set
            {
                this.SetValue(ContextDataProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the editor is for a lookup.
        /// That is, it created in order to edit a left expression of a lookup
        /// property.
        /// </summary>
        public bool IsLeftExpressionForLookup
        {
            get
            {
                // Convert.ToBoolean is used instead of a cast to read the stored value. The
                // property is registered as bool with a default of false.
                return Convert.ToBoolean(this.GetValue(IsLeftExpressionForLookupProperty));
            }

            set
            {
                this.SetValue(IsLeftExpressionForLookupProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the left hand context data.
        /// </summary>
        public object LeftHandContextData
        {
            get
            {
                return this.GetValue(LeftHandContextDataProperty);
            }

            set
            {
                this.SetValue(LeftHandContextDataProperty, value);
            }
        }

        #endregion Properties

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static System.Windows.DependencyPropertyKey GetAvailableTypeDefinitionsPropertyKey()
        {
            // Read-only dependency properties are registered lazily here so that the public static
            // field initializer and the private setter both get the same key. Whichever runs first
            // registers the property, and every later call returns the cached key. Registering the
            // same name twice on this owner type would throw, so all access to this key has to go
            // through this method.
            return AvailableTypeDefinitionsPropertyKey ?? (AvailableTypeDefinitionsPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("AvailableTypeDefinitions", typeof(IEnumerable<ITypeDefinition>), typeof(BooleanExpressionEditor), new System.Windows.PropertyMetadata(null)));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static DependencyPropertyKey GetLeftHandExpressionWatermarkPropertyKey()
        {
            // Same lazy key pattern as GetAvailableTypeDefinitionsPropertyKey. The public
            // LeftHandExpressionWatermarkProperty field and the private setter rely on this method
            // returning one shared key.
            return LeftHandExpressionWatermarkPropertyKey ?? (LeftHandExpressionWatermarkPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("LeftHandExpressionWatermark", typeof(string), typeof(BooleanExpressionEditor), new System.Windows.PropertyMetadata(null)));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static DependencyPropertyKey GetShowTypeChooserPropertyKey()
        {
            // Same lazy key pattern. The default is false, so the type chooser stays hidden until
            // OnOperatorTypeChanged sees IsA or Is.
            return ShowTypeChooserPropertyKey ?? (ShowTypeChooserPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("ShowTypeChooser", typeof(bool), typeof(BooleanExpressionEditor), new System.Windows.PropertyMetadata(false)));
        }

        #region Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanExpressionEditor"/> class.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BooleanExpressionEditor()
        {
            // The Loaded handler copies the ContextData binding onto LeftHandContextData. This has
            // to wait until bindings from the template and from the host are in place.
            this.Loaded += this.OnLoaded;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnLeftHandContextChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((BooleanExpressionEditor)o).UpdateAvailableTypeDefinitions();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void OnOperatorTypeChanged(System.Windows.DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var binaryComputeExpressionEditor = (BooleanExpressionEditor)o;
            // Only the two type-check operators, IsA and Is, show the type chooser and the
            // type-check watermark.
            if (binaryComputeExpressionEditor.OperatorType == BooleanOperatorType.IsInstanceOfType)
            {
                binaryComputeExpressionEditor.ShowTypeChooser = true;
                // The watermark is read from TypeCheckLeftHandWatermarkText at the moment the
                // operator changes. Changing that text later does not update an already shown
                // watermark until the operator changes again.
                binaryComputeExpressionEditor.LeftHandExpressionWatermark = binaryComputeExpressionEditor.TypeCheckLeftHandWatermarkText;
                // The list is refreshed when switching to a type check, because edits made while
                // another operator was selected may have changed the left type.
                binaryComputeExpressionEditor.UpdateAvailableTypeDefinitions();
            }
            else
            {
                binaryComputeExpressionEditor.ShowTypeChooser = false;
                // Any other operator hides the chooser and clears the watermark.
                // AvailableTypeDefinitions and SelectedTypeDefinition are left as they were.
                binaryComputeExpressionEditor.LeftHandExpressionWatermark = string.Empty;
            }

            // Type checks and error checks are never optional, so IsOptional is forced off for
            // IsA, Is, HasError and HasNoError. For any other operator, IsOptional keeps whatever
            // value it already had.
            if (binaryComputeExpressionEditor.OperatorType == BooleanOperatorType.IsInstanceOfType || binaryComputeExpressionEditor.OperatorType == BooleanOperatorType.ErrorsExist || binaryComputeExpressionEditor.OperatorType == BooleanOperatorType.ErrorsDoNotExist)
            {
                binaryComputeExpressionEditor.IsOptional = false;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateAvailableTypeDefinitions()
        {
            // LeftHandContextData takes precedence over ContextData. If the chosen value is not an
            // IVariableDefinitionCollection, the cast yields null and the code falls back to
            // ContextProviderTypeDefinition.
            var variableDefinitionCollection = (this.LeftHandContextData ?? this.ContextData) as IVariableDefinitionCollection;

            // Parsing needs all three inputs: a variable collection, left-hand text and an
            // operating context. If any is missing, the list is built from
            // ContextProviderTypeDefinition instead.
            if (variableDefinitionCollection != null && this.LeftHandExpression.IsNotEmpty() && this.OperatingContext != null)
            {
                var expression = ExpressionParser.Current.Parse(this.LeftHandExpression, variableDefinitionCollection, this.OperatingContext);
                // If the parse gives no expression or no data type, nothing is assigned.
                // AvailableTypeDefinitions then keeps the list from the previous update rather
                // than being cleared.
                if (expression != null && expression.DataType != null)
                {
                    this.SetAvailableTypeDefinitions(expression.DataType);
                }
            }
            else
            {
                this.SetAvailableTypeDefinitions(this.ContextProviderTypeDefinition);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetAvailableTypeDefinitions(ITypeDefinition type)
        {
            if (type.IsNotInstanceOf<InvalidTypeDefinition>() && this.OperatingContext != null && type != null)
            {
                var rootType = type;
                // The walk climbs to the topmost base type, so the chooser lists the whole
                // hierarchy and not just the descendants of the left type. For example, with Dog
                // deriving from Animal, a left expression of type Dog offers Animal and every type
                // descending from Animal, including siblings such as Cat.
                while (rootType.BaseTypeDefinition != null)
                {
                    rootType = rootType.BaseTypeDefinition;
                }

                // Get all types descending from the root type.
                var referringTypes = TypeDefinitionService.Current.FindDescendantGraph(rootType, this.OperatingContext);

                // The result of FindDescendantGraph is exposed as it is returned, and the chooser
                // binds to that sequence.
                this.AvailableTypeDefinitions = referringTypes;
            }
            else
            {
                // With no usable type or no operating context, the list is cleared so the chooser
                // does not show types from an earlier expression.
                this.AvailableTypeDefinitions = null;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnLoaded(object sender, EventArgs e)
        {
            var bindingExpression = this.GetBindingExpression(ContextDataProperty);
            var leftHandBindingExpression = this.GetBindingExpression(LeftHandContextDataProperty);

            // Assign left hand context data if there is any binding but only for this property if it is not bound.
            if (bindingExpression != null && leftHandBindingExpression == null)
            {
                // The left-hand context reuses the ContextData binding's own Binding object, so
                // both properties resolve against the same source. A binding the host sets on
                // LeftHandContextData directly always wins, because this runs only when that
                // property has no binding. The copy is made only once the control has loaded. A
                // ContextData binding added after that is not mirrored, but a second Loaded event
                // would copy it.
                this.SetBinding(LeftHandContextDataProperty, bindingExpression.ParentBinding);
            }
        }

        #endregion Methods
    }
}
