/*
 * Wraps a model definition for binding and raises PropertyChanged for the model and for every
 * property computed from it. The process list is a single collection kept in place and reconciled
 * with the entity's process properties on each read, so observers see edits to the same collection
 * rather than a new one.
 */
namespace MiriRa.TypeDefinition {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;

    using MiriRa.Common;
    using MiriRa.Entity;
    using MiriRa.Process;

    public class ReferencedModelDefinition : INotifyPropertyChanged {
        private IModelDefinition modelDefinition;

        private ObservableCollection<IProcessDefinition> processDefinitions;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Namespace {
            get {
                if (this.ModelDefinition != null) {
                    // This is a hard cast, so a model that does not implement INamespaceProvider
                    // throws InvalidCastException here rather than yielding empty text.
                    return Convert.ToString(((INamespaceProvider)this.ModelDefinition).Namespace);
                }
                return string.Empty;
            }
        }

        public IModelDefinition ModelDefinition {
            get {
                return this.modelDefinition;
            }
            set {
                if (Equals(this.modelDefinition, value)) {
                    return;
                }
                this.modelDefinition = value;
                // EntityDefinition, Namespace and ProcessDefinitions are computed from the model,
                // so their change is announced along with it; nothing is raised when the same
                // model is set again.
                this.OnPropertyChanged("ModelDefinition");
                this.OnPropertyChanged("EntityDefinition");
                this.OnPropertyChanged("Namespace");
                this.OnPropertyChanged("ProcessDefinitions");
            }
        }

        public IEntityDefinition EntityDefinition {
            get {
                return this.ModelDefinition as IEntityDefinition;
            }
        }

        private IProcessDefinition processDefinition;
        public IProcessDefinition ProcessDefinition
        {
            get
            {
                return this.processDefinition;
            }
            set
            {
                if (Equals(this.processDefinition, value))
                {
                    return;
                }
                this.processDefinition = value;
                this.OnPropertyChanged("ProcessDefinition");
            }
        }

        public ObservableCollection<IProcessDefinition> ProcessDefinitions {
            get {
                var entity = this.ModelDefinition as IEntityDefinition;
                if (entity == null) {
                    // A model that is not an entity has no process properties, so the list is
                    // emptied.
                    this.processDefinitions.Clear();
                }
                else {
                    // Matching compares each process Id with the Ids of the property entries
                    // themselves. With processes 1 and 2 and properties 2 and 3, process 1 is
                    // removed and property 3's ProcessDefinition is added, leaving 2 and 3.
                    this.processDefinitions.RemoveWhere(process => entity.ProcessProperties.All(entityProcess => entityProcess.Id != process.Id));
                    this.processDefinitions.AddRange(
                        entity.ProcessProperties.Where(entityProcess => this.processDefinitions.All(process => process.Id != entityProcess.Id))
                            .Select(property => property.ProcessDefinition));
                }

                return this.processDefinitions;
            }
            set {
                // Reading ProcessDefinitions here reconciles the current collection first; a
                // replacement collection is reconciled against the model on its next read.
                if (Equals(this.ProcessDefinitions, value)) {
                    return;
                }
                this.processDefinitions = value;
                this.OnPropertyChanged("ProcessDefinitions");
            }
        }

        public ReferencedModelDefinition() {
            this.processDefinitions = new ObservableCollection<IProcessDefinition>();
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
