/*
 * Models a data transfer definition as a thin wrapper around an inner entity definition.
 * Properties, process properties and the refresh calls are forwarded to that inner definition,
 * while contract name, target namespace, contract type and originator are kept here. Namespace is
 * read from the originator's PropertyNamespace and is null when there is no originator, and
 * setting BasedOn also sets the base of the inner definition. Most setters return early on an
 * unchanged value, call Guard.State with IsImmutable, store the value and raise PropertyChanged
 * for it and for the properties derived from it. Clone makes its copy through an XML
 * serialize/deserialize round trip.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.DataTransfer
{
    /// <inheritdoc cref="MiriRa.DataTransfer.IDataTransferDefinition" />
    /// <summary>
    /// Defines a data transfer model.
    /// </summary>
    public class DataTransferDefinition : ModelDefinition<IDataTransferDefinition>, IDataTransferDefinition
    {
        /// <summary>
        /// PerformModelSpecificUpdateFrom writes this field directly, which skips the BasedOn
        /// setter's guard, its notifications and its change to the inner definition's base.
        /// </summary>
        private IDataTransferDefinition basedOn;
        /// <summary>
        /// Set on the first read of XmlSerializer and reused after that.
        /// </summary>
        private IDataTransferDefinitionXmlSerializer xmlSerializer;
        /// <summary>
        /// The constructor writes this field directly, so no immutability check or Namespace
        /// notification happens at construction.
        /// </summary>
        private IDataTransferOriginatorDefinition originator;
        /// <summary>
        /// Taken from the originator's ModelType at construction; the Originator setter does not
        /// update it, so the two can differ after the originator changes.
        /// </summary>
        private ModelType originatorModelType;
        private string contractName;
        private string serviceTargetNamespace;
        private string contractType;
        /// <summary>
        /// Every forwarded property and refresh call dereferences this, so a null inner definition
        /// makes them throw NullReferenceException.
        /// </summary>
        private IEntityDefinition innerEntityDefinition;

        /// <inheritdoc />
        public override ModelType ModelType => ModelType.DataTransfer;

        /// <inheritdoc />
        public override bool IsImmutable => base.IsImmutable;

        /// <inheritdoc />
        public override NamespaceInfo Namespace => this.Originator?.PropertyNamespace;


        /// <summary>
        /// The cast throws InvalidCastException if the inner definition does not implement
        /// IPropertiesProviderModelDefinition.
        /// </summary>
        public ProcessPropertyCollection ProcessProperties => ((IPropertiesProviderModelDefinition)this.InnerEntityDefinition).ProcessProperties;

        /// <summary>
        /// Returns the inner definition's collection object, so this definition keeps no property
        /// list of its own.
        /// </summary>
        public EntityDefinitionPropertyCollection Properties => this.InnerEntityDefinition.Properties;

        /// <summary>
        /// A new DynamicModelQualifiedNamespaceInfo is built from Id on every read, unlike
        /// Namespace, which comes from the originator.
        /// </summary>
        public NamespaceInfo PropertyNamespace => new DynamicModelQualifiedNamespaceInfo(this.Id);

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the contract name.
        /// </summary>
        public string ContractName
        {
            get => this.contractName;
            set
            {
                // The comparison is ordinal, so "Name" and "name" count as different values. An
                // equal value returns before the immutability check.
                if (string.Equals(this.contractName, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The check comes after the equality test and before the field is written.
                Guard.State(this.IsImmutable, "Cannot modify immutable object");
                this.contractName = value;

                this.OnPropertyChanged(nameof(this.ContractName));
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the contract Namespace.
        /// </summary>
        public string ServiceTargetNamespace
        {
            get => this.serviceTargetNamespace;
            set
            {
                if (string.Equals(this.serviceTargetNamespace, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Uses the same order as ContractName: equality test, immutability check, write,
                // notification.
                Guard.State(this.IsImmutable, "Cannot modify immutable object");
                this.serviceTargetNamespace = value;

                this.OnPropertyChanged(nameof(this.ServiceTargetNamespace));
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the contract data type.
        /// </summary>
        public string ContractType
        {
            get => this.contractType;
            set
            {
                if (string.Equals(this.contractType, value, StringComparison.Ordinal))
                {
                    return;
                }

                // No Guard.State call comes before this write, unlike the setters around it.
                this.contractType = value;

                this.OnPropertyChanged(nameof(this.ContractType));
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the originator whose property namespace this uses.
        /// </summary>
        public IDataTransferOriginatorDefinition Originator
        {
            get => this.originator;
            set
            {
                // Static Equals treats two nulls as equal and otherwise uses the originator's own
                // Equals.
                if (Equals(this.originator, value))
                {
                    return;
                }

                Guard.State(this.IsImmutable, "Cannot modify immutable object");
                this.originator = value;
                // Namespace is read through the originator, so its change is raised as well.
                this.OnPropertyChanged(nameof(this.Namespace));
                this.OnPropertyChanged(nameof(this.Originator));
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// Gets the model from which this inherits.
        /// </summary>
        public IModelDefinition BaseModel => this.BasedOn;

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the base <see cref="IEditableComponent" />.
        /// </summary>
        public IDataTransferDefinition BasedOn
        {
            get => this.basedOn;
            set
            {
                if (Equals(this.basedOn, value))
                {
                    return;
                }

                // Uses the delegate overload, whose message includes this definition's ToString()
                // output.
                Guard.State(this.IsImmutable, () => this.GetCannotModifyImmutableObjectText());
                // The inner definition's base is set before the field. A null value clears it
                // through the ?. operator. If this assignment throws, basedOn keeps its old value.
                this.InnerEntityDefinition.BasedOn = value?.InnerEntityDefinition;
                this.basedOn = value;
                this.OnPropertyChanged(nameof(this.BaseModel));
                // InheritanceRoot follows the chain: with C based on B and B based on A, the root
                // of C is A; with no base it is C itself.
                this.OnPropertyChanged(nameof(this.InheritanceRoot));
                this.OnPropertyChanged(nameof(this.BasedOn));
            }
        }

        /// <inheritdoc />
        public IDataTransferDefinition InheritanceRoot => this.BasedOn == null ? this : this.BasedOn.InheritanceRoot;

        /// <inheritdoc />
        /// <summary>
        /// Gets or sets the model type from which this inherits.
        /// </summary>
        public ModelType OriginatorModelType
        {
            get => this.originatorModelType;
            set
            {
                if (this.originatorModelType == value)
                {
                    return;
                }

                Guard.State(this.IsImmutable, "Cannot modify immutable object");
                this.originatorModelType = value;

                this.OnPropertyChanged(nameof(this.OriginatorModelType));
            }
        }

        /// <summary>
        /// The private setter is used only by the constructor. It raises PropertyChanged for
        /// ProcessProperties and Properties too, because both read through this definition.
        /// </summary>
        public IEntityDefinition InnerEntityDefinition
        {
            get => this.innerEntityDefinition;
            private set
            {
                if (Equals(this.innerEntityDefinition, value))
                {
                    return;
                }

                this.innerEntityDefinition = value;
                this.OnPropertyChanged(nameof(this.ProcessProperties));
                this.OnPropertyChanged(nameof(this.Properties));
                this.OnPropertyChanged(nameof(this.InnerEntityDefinition));
            }
        }

        /// <summary>
        /// Gets the <see cref="IDataTransferDefinitionXmlSerializer" />.
        /// </summary>
        private IDataTransferDefinitionXmlSerializer XmlSerializer => this.xmlSerializer ?? (this.xmlSerializer = ServiceFactory.Current.Create<IDataTransferDefinitionXmlSerializer>());

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTransferDefinition" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="originator">The originator.</param>
        /// <param name="innerEntityDefinition">The inner entity definition.</param>
        /// <param name="libraryDco">The library data carrier.</param>
        public DataTransferDefinition(string name, Identifier identifier, IDataTransferOriginatorDefinition originator, DataTransferEntityDefinition innerEntityDefinition, LibraryDco libraryDco)
            : base(name, identifier, libraryDco, null)
        {
            // Goes through the private setter, so PropertyChanged is raised three times during
            // construction.
            this.InnerEntityDefinition = innerEntityDefinition;
            this.originator = originator;
            if (originator != null)
            {
                // The cast throws InvalidCastException if the originator is not an
                // IEditableComponent; with a null originator, originatorModelType keeps its
                // default.
                this.originatorModelType = ((IEditableComponent)this.originator).ModelType;
            }
        }

        /// <inheritdoc />
        public void Refresh()
        {
            try
            {
                // This and the other forwarding methods log the failure with this definition as
                // context and rethrow with throw;, which keeps the original stack trace.
                this.InnerEntityDefinition.Refresh();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public void RefreshProperties()
        {
            try
            {
                this.InnerEntityDefinition.RefreshProperties();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing the properties on [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public void RefreshProperty(Identifier propertyId)
        {
            try
            {
                this.InnerEntityDefinition.RefreshProperty(propertyId);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing the property [{0}] on [{1}]", propertyId, this);
                throw;
            }
        }

        /// <inheritdoc />
        public IEnumerable<IInheritanceModel> FindDescendants(IOperatingContext operatingContext)
        {
            try
            {
                // Hands this definition and the context to DataTransferDefinitionService.Current,
                // which produces the result.
                return DataTransferDefinitionService.Current.FindDescendants(this, operatingContext, true);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding descendants [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public override object Clone()
        {
            try
            {
                // The copy is made by serializing this definition and deserializing it against its
                // own library's data carrier. The result is cast to DataTransferDefinition and
                // throws if the serializer returns another type.
                IDataTransferDefinitionXmlSerializer serializer = this.XmlSerializer;
                var clone = (DataTransferDefinition)serializer.Deserialize(serializer.Serialize(this), this.LibraryDefinition.LibraryDco);
                // The clone is made mutable even when the source is immutable, and it is marked as
                // a clone.
                clone.SetImmutability(false);
                clone.IsClone = true;
                return clone;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "cloning [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                // The adapter receives only the Id and the context, not this instance.
                return new DataTransferTypeDefinitionAdapter(this.Id, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // When there is no originator, Namespace is null and interpolation writes it as an
            // empty string.
            return $"Name: {this.Name}, Namespace: {this.Namespace}, ModelType: {this.ModelType}, Id: {this.Id}";
        }

        /// <inheritdoc />
        protected override void PerformModelSpecificUpdateFrom(IDataTransferDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            // Writes the field and not the setter, so the inner definition's base is not set here.
            this.basedOn = sourceModelDefinition.BasedOn;
            // These assignments go through the setters, so each changed value runs the
            // immutability check and raises PropertyChanged.
            this.ContractName = sourceModelDefinition.ContractName;
            this.ServiceTargetNamespace = sourceModelDefinition.ServiceTargetNamespace;
            this.ContractType = sourceModelDefinition.ContractType;
            this.Originator = sourceModelDefinition.Originator;
            this.OriginatorModelType = sourceModelDefinition.OriginatorModelType;

            // The cast requires the source to be a DataTransferDefinition; any other
            // IDataTransferDefinition throws InvalidCastException here, after the fields above
            // have already been copied.
            this.InnerEntityDefinition.UpdateFrom(((DataTransferDefinition)sourceModelDefinition).InnerEntityDefinition, operatingContext);
        }

        /// <summary>
        /// Builds the message used by the BasedOn setter's immutability check.
        /// </summary>
        private string GetCannotModifyImmutableObjectText()
        {
            return "Cannot modify an immutable object: " + this;
        }
    }
}
