/*
 * Wraps one model definition as a checkbox list entry and exposes its name, namespace, tags,
 * behaviors and simple properties for display. The checked state can be locked. Once IsLocked is
 * true, setting IsChecked leaves the current value in place. The caller must therefore set the
 * wanted check state before it locks the item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MiriRa.Entity;
using MiriRa.Taxonomy;
using MiriRa.Validation;
using MiriRa.View;
using Renravel.UI.Common.UserControls;
using PropertyChanged;

namespace Renravel.UI.View.ProjectEditor
{
    [AddINotifyPropertyChangedInterface]
    public class ModelChooserViewItem : ICheckBoxListItem, INotifyPropertyChanged
    {
        private bool _isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsChecked
        {
            get { return _isChecked; }
            // A locked item keeps its check state, so `IsChecked = false` on a checked, locked
            // item is silently ignored and the item stays checked.
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                if (!IsLocked)
                {
                    _isChecked = value;
                }
            }
        }
        
        public IPropertiesProviderModelDefinition ModelDefinition { get; private set; }

        public string Name
        {
            get { return ModelDefinition.Name; }
        }

        public string Namespace
        {
            // Convert.ToString turns a null Namespace into an empty string rather than throwing.
            get { return Convert.ToString(ModelDefinition.Namespace); }
        }

        public IEnumerable<Tag> Tags
        {
            get { return ModelDefinition.Tags; }
        }

        public IEnumerable<ProcessEntityDefinitionProperty> Behaviors
        {
            get { return ModelDefinition.ProcessProperties; }
        }

        public IEnumerable<SimpleEntityDefinitionProperty> SimpleProperties
        {
            get { return ModelDefinition.Properties.SimpleProperties; }
        }

        private bool _isLocked;

        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked == value) {
                    return;
                }
                _isLocked = value;
            }
        }

        public ModelChooserViewItem(IPropertiesProviderModelDefinition modelDefinition)
        {
            ModelDefinition = modelDefinition;
        }
    }
}
