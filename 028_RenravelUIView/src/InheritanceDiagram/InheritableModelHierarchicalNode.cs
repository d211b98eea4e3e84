/*
 * A diagram node that wraps an inheritance model definition. Namespace and Id are read straight
 * from the definition, while HasProcesses and HasData are worked out from it on first read and
 * then cached. Replacing the definition raises change notifications for every property derived
 * from it.
 */
namespace Renravel.UI.View.InheritanceDiagram
{
    #region Using Directives

    using System.Linq;
    using System.Runtime.CompilerServices;
    using Diagramming;
    using Renravel.Common.Identifiers;
    using MiriRa.Common;
    using MiriRa.Data;
    using MiriRa.Entity;
    using MiriRa.Enumeration;
    using MiriRa.TypeDefinition;

    #endregion

    public class InheritableModelHierarchicalNode : HierarchicalNode
    {
        /// <summary>
        /// Cached results of HasData and HasProcesses. The matching Evaluated flags record whether
        /// each one has been computed.
        /// </summary>
        private bool hasData;

        private bool hasProcesses;

        private bool hasDataEvaluated;

        private bool hasProcessesEvaluated;

        private string name;

        private IInheritanceModel modelDefinition;

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.name;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Uses ordinal comparison, so a change in letter case alone still counts as new
                // and raises a notification.
                if (string.Equals(this.name, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                this.name = value;

                this.OnPropertyChanged(nameof(Name));
            }
        }

        public NamespaceInfo Namespace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Reads the definition on every call, so ModelDefinition must be set before this
                // is read.
                return this.ModelDefinition.Namespace;
            }
        }

        public Identifier Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.ModelDefinition.Id;
            }
        }

        public IInheritanceModel ModelDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.modelDefinition;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (object.Equals(this.modelDefinition, value))
                {
                    return;
                }

                this.modelDefinition = value;

                // The derived properties are announced along with ModelDefinition itself, so
                // bindings to them read again.
                this.OnPropertyChanged(nameof(Namespace));
                this.OnPropertyChanged(nameof(Id));
                this.OnPropertyChanged(nameof(HasProcesses));
                this.OnPropertyChanged(nameof(HasData));
                this.OnPropertyChanged(nameof(ModelDefinition));
            }
        }

        public bool HasProcesses
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!this.hasProcessesEvaluated)
                {
                    // A definition that is not a properties provider, or whose ProcessProperties
                    // is null, leaves the result false.
                    if (this.ModelDefinition is IPropertiesProviderModelDefinition definition && definition.ProcessProperties != null)
                    {
                        // True when at least one process property is a local implementation. For
                        // example, three process properties of which none is local give false.
                        this.hasProcesses = definition.ProcessProperties.Any(processProperty => processProperty.IsLocalImplementation);
                    }

                    this.hasProcessesEvaluated = true;
                }

                return this.hasProcesses;
            }
        }

        public bool HasData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!this.hasDataEvaluated)
                {
                    // Enumeration definitions are tested first and answer from
                    // HasEnumerationEntries. Other entity definitions answer whether DataEntries
                    // has any element. Null DataEntries, or any other kind of definition, leaves
                    // the result false.
                    if (this.ModelDefinition is IEnumerationEntityDefinition definition)
                    {
                        this.hasData = definition.HasEnumerationEntries;
                    } else if (this.ModelDefinition is IEntityDefinition entityDefinition && entityDefinition.DataEntries != null)
                    {
                        this.hasData = entityDefinition.DataEntries.Any();
                    }

                    this.hasDataEvaluated = true;
                }

                return this.hasData;
            }           
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public InheritableModelHierarchicalNode()
        {
        }
    }
}
