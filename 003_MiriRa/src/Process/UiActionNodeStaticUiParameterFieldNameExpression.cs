/*
 * Describes one static UI parameter field: its name and editor type, optional view and resource
 * selections, and a value expression alongside its text. Three constructors fill progressively
 * more of the properties, and Clone builds the new instance through the widest one so that all
 * nine properties carry over.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Renravel.Common.Identifiers;

namespace MiriRa.Process
{
    [SuppressMessage("Style", "CA1812")]
    public class UiActionNodeStaticUiParameterFieldNameExpression : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Only the name and editor type are set; every other property stays at its default until
        /// assigned.
        /// </summary>
        public UiActionNodeStaticUiParameterFieldNameExpression(string fieldName, string editorType)
        {
            FieldName = fieldName;
            EditorType = editorType;
        }

        /// <summary>
        /// Sets the name, the editor type and the value expression with its text, leaving the view,
        /// resource, additional text and Text properties at their defaults.
        /// </summary>
        public UiActionNodeStaticUiParameterFieldNameExpression(string fieldName,
            string editorType,
            string valueExpressionText,
            Expression.IExpression valueExpression)
        {
            FieldName = fieldName;
            EditorType = editorType;
            ValueExpressionText = valueExpressionText;
            ValueExpression = valueExpression;
        }

        public UiActionNodeStaticUiParameterFieldNameExpression(string fieldName,
            string editorType,
            string additionalValueText,
            View.IViewDefinition selectedViewDefinition,
            Identifier viewId,
            Identifier selectedResource, 
            string valueExpressionText,
            Expression.IExpression valueExpression,
            string text)
        {
            FieldName = fieldName;
            EditorType = editorType;
            AdditionalValueText = additionalValueText;
            SelectedViewDefinition = selectedViewDefinition;
            ViewId = viewId;
            SelectedResource = selectedResource;
            ValueExpressionText = valueExpressionText;
            ValueExpression = valueExpression;
            Text = text;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string FieldName { get; set; }
        public string EditorType { get; set; }

        public string AdditionalValueText { get; set; }
        public View.IViewDefinition SelectedViewDefinition { get; set; }
        public Identifier ViewId { get; set; }
        public Identifier SelectedResource { get; set; }

        public string ValueExpressionText { get; set; }
        public Expression.IExpression ValueExpression { get; set; }
        public string Text { get; set; }


        /// <summary>
        /// The copy is shallow: the new instance receives the same SelectedViewDefinition and
        /// ValueExpression references, so changes made through one of those objects show in both
        /// instances.
        /// </summary>
        public object Clone()
        {
            return new UiActionNodeStaticUiParameterFieldNameExpression(FieldName, EditorType, AdditionalValueText, SelectedViewDefinition,
                ViewId, SelectedResource, ValueExpressionText, ValueExpression, Text);
        }
    }
}
