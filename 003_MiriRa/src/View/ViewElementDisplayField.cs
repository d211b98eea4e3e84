using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Renravel.Common.Identifiers;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

namespace MiriRa.View
{
    /// <summary>
    /// A field a view element shows in the view editor: its name, the editor that edits it, its label and
    /// grouping, and the options, editor parameters, behavior parameters, default values and value bindings
    /// set on it. A field of a base view element is shown on a derived element as a derived field, which
    /// reads the base field's settings wherever it sets none of its own.
    /// </summary>
    public class ViewElementDisplayField : INotifyPropertyChanged, ICloneable, MiriRa.Entity.IEntityDataItem
    {
        private string fieldName;
        private string editorType;
        private string label;
        private string[] grouping;
        private string localDescription;
        private string localDescriptionOptions;

        public event PropertyChangedEventHandler PropertyChanged;

        public ViewElementDisplayField(IViewElementDefinition viewElementDefinition, string fieldName, string editorType, string label, bool affectsRender, bool isLocalizable)
        {
            ViewElementDefinition = viewElementDefinition;
            this.fieldName = fieldName;
            this.editorType = editorType;
            this.label = label;
            AffectsRender = affectsRender;
            IsLocalizable = isLocalizable;
        }

        /// <summary>The view element the field belongs to.</summary>
        public IViewElementDefinition ViewElementDefinition { get; }

        /// <summary>The field of the base view element this field is derived from, if any.</summary>
        public ViewElementDisplayField BaseDisplayField { get; private set; }

        public string FieldName
        {
            get => fieldName;
            set { fieldName = value; OnPropertyChanged(nameof(FieldName)); }
        }

        public string EditorType
        {
            get => editorType;
            set { editorType = value; OnPropertyChanged(nameof(EditorType)); }
        }

        public string Label
        {
            get => label;
            set { label = value; OnPropertyChanged(nameof(Label)); }
        }

        public string[] Grouping
        {
            get => grouping ?? BaseDisplayField?.Grouping ?? new string[0];
            set { grouping = value; OnPropertyChanged(nameof(Grouping)); }
        }

        public bool AffectsRender { get; set; }

        public bool IsLocalizable { get; set; }

        public bool SerializedFieldContainerProvider { get; set; }

        public string LocalDescription
        {
            get => localDescription;
            set { localDescription = value; OnPropertyChanged(nameof(LocalDescription)); OnPropertyChanged(nameof(Description)); }
        }

        public string Description => localDescription ?? BaseDisplayField?.Description;

        public string LocalDescriptionOptions
        {
            get => localDescriptionOptions;
            set { localDescriptionOptions = value; OnPropertyChanged(nameof(LocalDescriptionOptions)); OnPropertyChanged(nameof(DescriptionOptions)); }
        }

        public string DescriptionOptions => localDescriptionOptions ?? BaseDisplayField?.DescriptionOptions;

        public ObservableCollection<ViewElementDisplayFieldOption> LocalViewElementDisplayFieldOptions { get; } = new ObservableCollection<ViewElementDisplayFieldOption>();

        /// <summary>The field's own options, or the base field's when it has none.</summary>
        public IEnumerable<ViewElementDisplayFieldOption> ViewElementDisplayFieldOptions =>
            LocalViewElementDisplayFieldOptions.Any() || BaseDisplayField == null ? LocalViewElementDisplayFieldOptions : BaseDisplayField.ViewElementDisplayFieldOptions;

        public ObservableCollection<ViewElementDisplayFieldEditorParameter> LocalViewElementDisplayFieldEditorParameters { get; } = new ObservableCollection<ViewElementDisplayFieldEditorParameter>();

        /// <summary>The field's own editor parameters and those of the base field with keys it does not set.</summary>
        public IEnumerable<ViewElementDisplayFieldEditorParameter> ViewElementDisplayFieldEditorParameters =>
            BaseDisplayField == null
                ? LocalViewElementDisplayFieldEditorParameters
                : LocalViewElementDisplayFieldEditorParameters.Concat(BaseDisplayField.ViewElementDisplayFieldEditorParameters.Where(parameter => LocalViewElementDisplayFieldEditorParameters.All(local => local.Key != parameter.Key))).ToList();

        public ObservableCollection<ViewElementDisplayFieldBehaviorParameter> BehaviorParameters { get; } = new ObservableCollection<ViewElementDisplayFieldBehaviorParameter>();

        public ObservableCollection<ViewElementDisplayFieldPropertyDefaultValue> LocalDefaultValues { get; } = new ObservableCollection<ViewElementDisplayFieldPropertyDefaultValue>();

        /// <summary>The field's own default values, or the base field's when it has none.</summary>
        public IEnumerable<ViewElementDisplayFieldPropertyDefaultValue> DefaultValues =>
            LocalDefaultValues.Any() || BaseDisplayField == null ? LocalDefaultValues : BaseDisplayField.DefaultValues;

        public ObservableCollection<ViewElementDisplayFieldValueBinding> LocalFieldDetailValueBindings { get; } = new ObservableCollection<ViewElementDisplayFieldValueBinding>();

        /// <summary>The field's own value bindings followed by the base field's.</summary>
        public IEnumerable<ViewElementDisplayFieldValueBinding> FieldDetailValueBindings =>
            BaseDisplayField == null ? LocalFieldDetailValueBindings : LocalFieldDetailValueBindings.Concat(BaseDisplayField.FieldDetailValueBindings).ToList();

        /// <summary>The default value the field gives the named property of its editor, or null.</summary>
        public object GetDefaultValue(string propertyName)
        {
            return DefaultValues.FirstOrDefault(defaultValue => defaultValue.PropertyName == propertyName)?.DefaultValue;
        }

        public void AddOption(ViewElementDisplayFieldOption option)
        {
            LocalViewElementDisplayFieldOptions.Add(option);
        }

        public void AddEditorParameter(ViewElementDisplayFieldEditorParameter editorParameter)
        {
            LocalViewElementDisplayFieldEditorParameters.Add(editorParameter);
        }

        public void AddBehaviorParameter(string parameterName, ITypeDefinition parameterDataType, VariableType parameterType, bool isOptional, bool sendUiParameters)
        {
            BehaviorParameters.Add(new ViewElementDisplayFieldBehaviorParameter(parameterName, parameterDataType, parameterType) { IsOptional = isOptional, SendUiParameters = sendUiParameters });
        }

        public void AddDynamicBehaviorParameter(Identifier variableNameProviderId, Identifier dataTypeProviderId, VariableType parameterType, bool isList, bool isOptional, bool sendUiParameters)
        {
            BehaviorParameters.Add(new ViewElementDisplayFieldBehaviorParameter(dataTypeProviderId, variableNameProviderId, parameterType, isOptional, isList) { SendUiParameters = sendUiParameters });
        }

        public void AddDefaultPropertyValue(string propertyName, string value, bool isExplicit)
        {
            // The default value of a field always belongs to its "Text" property.
            LocalDefaultValues.Add(new ViewElementDisplayFieldPropertyDefaultValue(value) { IsExplicit = isExplicit });
        }

        public void AddValueBinding(ViewElementDisplayFieldValueBinding valueBinding)
        {
            LocalFieldDetailValueBindings.Add(valueBinding);
        }

        /// <summary>
        /// True when the other field is a different field sharing one of this field's groupings.
        /// </summary>
        public bool IsGroupingMatch(ViewElementDisplayField otherDisplayField)
        {
            return otherDisplayField != null
                   && otherDisplayField.FieldName != FieldName
                   && Grouping.Intersect(otherDisplayField.Grouping).Any();
        }

        /// <summary>
        /// Makes the field a derived view element shows for this field of its base element.
        /// </summary>
        public ViewElementDisplayField CreateDerivedDisplayField(IViewElementDefinition derivedViewElementDefinition)
        {
            return new ViewElementDisplayField(derivedViewElementDefinition, FieldName, EditorType, Label, AffectsRender, IsLocalizable)
            {
                SerializedFieldContainerProvider = SerializedFieldContainerProvider,
                BaseDisplayField = this
            };
        }

        public object Clone()
        {
            var clone = new ViewElementDisplayField(ViewElementDefinition, FieldName, EditorType, Label, AffectsRender, IsLocalizable)
            {
                SerializedFieldContainerProvider = SerializedFieldContainerProvider,
                BaseDisplayField = BaseDisplayField,
                grouping = grouping?.ToArray(),
                localDescription = localDescription,
                localDescriptionOptions = localDescriptionOptions
            };
            foreach (var option in LocalViewElementDisplayFieldOptions)
                clone.LocalViewElementDisplayFieldOptions.Add((ViewElementDisplayFieldOption)option.Clone());
            foreach (var parameter in LocalViewElementDisplayFieldEditorParameters)
                clone.LocalViewElementDisplayFieldEditorParameters.Add((ViewElementDisplayFieldEditorParameter)parameter.Clone());
            foreach (var parameter in BehaviorParameters)
                clone.BehaviorParameters.Add((ViewElementDisplayFieldBehaviorParameter)parameter.Clone());
            foreach (var defaultValue in LocalDefaultValues)
                clone.LocalDefaultValues.Add((ViewElementDisplayFieldPropertyDefaultValue)defaultValue.Clone());
            foreach (var valueBinding in LocalFieldDetailValueBindings)
                clone.LocalFieldDetailValueBindings.Add((ViewElementDisplayFieldValueBinding)valueBinding.Clone());
            return clone;
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            return $"FieldName: {FieldName}, EditorType: {EditorType}";
        }
    }
}
