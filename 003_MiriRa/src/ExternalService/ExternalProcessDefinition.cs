/*
 * Models an external process as a mutable-or-immutable definition holding a target class, method,
 * namespace, external reference and two owned parameter collections, inputs and outputs. Each
 * public setter skips unchanged values, consults Guard.State with IsImmutable before storing, and
 * raises property-change notifications. GetTypeDefinition lazily builds and caches a complex type
 * with "Inputs" and "Outputs" members whose members mirror the parameters.
 * PerformModelSpecificUpdateFrom copies another definition's values and parameters into this one
 * and then brings any already-cached type definition in line with the source's. Clone makes a
 * mutable copy by round-tripping the definition through an XML serializer obtained from the
 * service factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using MiriRa.WebService.Interface;

namespace MiriRa.ExternalService
{
    public class ExternalProcessDefinition : ModelDefinition<IExternalProcessDefinition>, IExternalProcessDefinition
    {
        /// <summary>
        /// Guards only the first build of typeDefinition in GetTypeDefinition.
        /// </summary>
        private readonly object locker = new object();
        private string externalClassName;
        private string externalMethodName;
        private string externalNamespace;
        private IExternalProcessDefinitionXmlSerializer externalProcessDefinitionXmlSerializer;
        private IExternalReferenceDefinition externalReference;
        private ExternalProcessParameterCollection inputParameters;
        private ExternalProcessParameterCollection outputParameters;
        /// <summary>
        /// Cached result of CreateComplexTypeDefinition; stays null until GetTypeDefinition is
        /// first called, and PerformModelSpecificUpdateFrom adjusts it in place rather than
        /// clearing it.
        /// </summary>
        private ComplexTypeDefinition typeDefinition;

        public override ModelType ModelType => ModelType.ExternalProcess;

        public override bool IsImmutable => base.IsImmutable;

        /// <summary>
        /// Derived from ExternalReference, so a definition without a reference reports a null
        /// namespace; the ExternalReference setter raises the change for this property too.
        /// </summary>
        public override NamespaceInfo Namespace => this.ExternalReference == null
            ? null
            : this.ExternalReference.PropertyNamespace;

        /// <summary>
        /// Resolved from ServiceFactory.Current on first use and reused afterwards; access is not
        /// locked, so concurrent first calls may each create one.
        /// </summary>
        private IExternalProcessDefinitionXmlSerializer ExternalProcessDefinitionXmlSerializer
        {
            get
            {
                if (this.externalProcessDefinitionXmlSerializer == null)
                {
                    this.externalProcessDefinitionXmlSerializer =
                        ServiceFactory.Current.Create<IExternalProcessDefinitionXmlSerializer>();
                }

                return this.externalProcessDefinitionXmlSerializer;
            }
        }

        public IExternalReferenceDefinition ExternalReference
        {
            get => this.externalReference;
            set
            {
                // Returning early on an equal value means reassigning the current reference
                // neither reaches the Guard.State check nor raises notifications.
                if (object.Equals(this.externalReference, value))
                {
                    return;
                }
                Guard.State(this.IsImmutable, () =>
                    "Cannot modify an immutable external process: " + this);
                this.externalReference = value;
                // Namespace is raised before ExternalReference because its value comes from the
                // new reference's PropertyNamespace.
                this.OnPropertyChanged(nameof(this.Namespace));
                this.OnPropertyChanged(nameof(this.ExternalReference));
            }
        }

        public ExternalProcessParameterCollection InputParameters
        {
            get => this.inputParameters;
            // Private, so the collections are replaced only by the constructor; later changes go
            // through the collection itself, as PerformModelSpecificUpdateFrom does.
            private set
            {
                if (object.Equals(this.inputParameters, value))
                {
                    return;
                }

                Guard.State(this.IsImmutable, () =>
                    "Cannot modify an immutable external process: " + this);
                this.inputParameters = value;
                this.OnPropertyChanged(nameof(this.InputParameters));
            }
        }

        public ExternalProcessParameterCollection OutputParameters
        {
            get => this.outputParameters;
            private set
            {
                if (object.Equals(this.outputParameters, value))
                {
                    return;
                }

                Guard.State(this.IsImmutable, () =>
                    "Cannot modify an immutable external process: " + this);
                this.outputParameters = value;
                this.OnPropertyChanged(nameof(this.OutputParameters));
            }
        }

        public string ExternalClassName
        {
            get => this.externalClassName;
            set
            {
                // string.Equals is ordinal and null-aware here, so null to null or identical text
                // is a no-op with no notification.
                if (string.Equals(this.externalClassName, value))
                {
                    return;
                }

                Guard.State(this.IsImmutable, () =>
                    "Cannot modify an immutable external process: " + this);
                this.externalClassName = value;
                this.OnPropertyChanged(nameof(this.ExternalClassName));
            }
        }

        public string ExternalMethodName
        {
            get => this.externalMethodName;
            set
            {
                if (string.Equals(this.externalMethodName, value))
                {
                    return;
                }

                Guard.State(this.IsImmutable, () =>
                    "Cannot modify an immutable external process: " + this);
                this.externalMethodName = value;
                this.OnPropertyChanged(nameof(this.ExternalMethodName));
            }
        }

        public string ExternalNamespace
        {
            get => this.externalNamespace;
            set
            {
                if (string.Equals(this.externalNamespace, value))
                {
                    return;
                }

                Guard.State(this.IsImmutable, () =>
                    "Cannot modify an immutable external process: " + this);
                this.externalNamespace = value;
                this.OnPropertyChanged(nameof(this.ExternalNamespace));
            }
        }

        public ExternalProcessDefinition(string name, Identifier identifier, LibraryDco libraryDco) :
            base(name, identifier, libraryDco, null)
        {
            // Both collections are created with this definition as their owner; the fields start
            // null, so these assignments pass the equality check and go through the setters'
            // Guard.State check and notifications.
            this.InputParameters = new ExternalProcessParameterCollection(this);
            this.OutputParameters = new ExternalProcessParameterCollection(this);
        }

        public override object Clone()
        {
            try
            {
                // The copy is made by serializing this definition and deserializing it against the
                // owning library's LibraryDco, so the clone gets its own parameter collections
                // rather than sharing this instance's.
                var clone = (ExternalProcessDefinition) this.ExternalProcessDefinitionXmlSerializer.Deserialize(
                    this.ExternalProcessDefinitionXmlSerializer.Serialize(this),
                    this.LibraryDefinition.LibraryDco);
                // The clone is made mutable regardless of this instance's state and flagged with
                // IsClone so callers can tell it apart.
                clone.SetImmutability(false);
                clone.IsClone = true;
                return clone;
            }
            catch (Exception exception)
            {
                // Failures are logged with this definition in the message and rethrown unchanged,
                // the same pattern every public method here uses.
                ExceptionLogger.LogException(exception, "creating clone of external process [{0}]", this);
                throw;
            }
        }

        public IComplexTypeDefinition GetTypeDefinition()
        {
            try
            {
                // Double-checked test: the outer check skips the lock once built, the inner one
                // stops a second thread that waited on the lock from building again.
                if (this.typeDefinition == null)
                {
                    lock (this.locker)
                    {
                        if (this.typeDefinition == null)
                        {
                            this.CreateComplexTypeDefinition();
                        }
                    }
                }

                return this.typeDefinition;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(
                    exception,
                    "getting type definition for external process [{0}]",
                    this);
                throw;
            }
        }

        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating type definition");
                throw;
            }
        }

        public IEnumerable<IProcessParameter> RetrieveInputOutputParameters()
        {
            try
            {
                // Inputs come first, then outputs; with two inputs and one output the result holds
                // three items in that order, copied into a new list so later collection changes do
                // not alter it.
                var inputOutputParameters = new List<IProcessParameter>();
                inputOutputParameters.AddRange(this.InputParameters);
                inputOutputParameters.AddRange(this.OutputParameters);
                return inputOutputParameters;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting input output parameters [{0}]", this);
                throw;
            }
        }

        public IEnumerable<IProcessParameter> RetrieveInputParameters()
        {
            try
            {
                // Returns the live collection itself, not a copy.
                return this.InputParameters;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting input parameters [{0}]", this);
                throw;
            }
        }

        public IEnumerable<IProcessParameter> RetrieveOutputParameters()
        {
            try
            {
                return this.OutputParameters;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting output parameters [{0}]", this);
                throw;
            }
        }

        protected override void PerformModelSpecificUpdateFrom(
            IExternalProcessDefinition sourceModelDefinition,
            IOperatingContext operatingContext)
        {
            // Assigning through the public setters means each change is checked against
            // IsImmutable and raises its own notification.
            this.ExternalClassName = sourceModelDefinition.ExternalClassName;
            this.ExternalMethodName = sourceModelDefinition.ExternalMethodName;
            this.ExternalNamespace = sourceModelDefinition.ExternalNamespace;
            this.ExternalReference = sourceModelDefinition.ExternalReference;

            // Both collections are emptied before refilling, so the result matches the source
            // exactly; CopyTo(this) gives each copied parameter this definition as owner instead
            // of the source.
            this.InputParameters.RemoveAll();
            foreach (var inputParameter in sourceModelDefinition.InputParameters)
            {
                this.InputParameters.Add(inputParameter.CopyTo(this));
            }

            this.OutputParameters.RemoveAll();
            foreach (var outputParameter in sourceModelDefinition.OutputParameters)
            {
                this.OutputParameters.Add(outputParameter.CopyTo(this));
            }

            // Calling GetTypeDefinition on the source builds its cached type if it was not built
            // yet; the cast assumes the result is a ComplexTypeDefinition.
            var tempTypeDefinition = (ComplexTypeDefinition)sourceModelDefinition.GetTypeDefinition();
            // Only adjusts this instance's cached type; if none was built yet, the next
            // GetTypeDefinition builds one from the parameters just copied.
            this.ResetVariables("Inputs", tempTypeDefinition);
            this.ResetVariables("Outputs", tempTypeDefinition);

        }

        private void ResetVariables(string memberName, ComplexTypeDefinition source)
        {
            // Does nothing when no type definition has been cached yet.
            if (this.typeDefinition != null)
            {
                var targetInputs = this.typeDefinition.Variables.FirstOrDefault(
                    memberDefinition => memberDefinition.MemberName == memberName);
                // A member missing here but present in the source is created first, named after
                // this definition plus the member name and keyed under this type's Id, so it can
                // then be reset like an existing one.
                if (targetInputs == null && source.Variables.Any(
                    memberDefinition => memberDefinition.MemberName == memberName))
                {
                    this.typeDefinition.AddMember(memberName, new UntrackedTypeDefinition(
                        this.Name + memberName,
                        this.typeDefinition.Namespace,
                        CompoundIdentifier.CreateKeyed(memberName, this.typeDefinition.Id)));
                    targetInputs = this.typeDefinition.Variables.FirstOrDefault(
                        memberDefinition => memberDefinition.MemberName == memberName);
                }
                if (targetInputs != null)
                {
                    var targetComplexTypeDefinition = (ComplexTypeDefinition)targetInputs.DataType;
                    var sourceInputs = source.Variables.FirstOrDefault(
                        memberDefinition => memberDefinition.MemberName == memberName);
                    // If the source lacks the member, the target member's variables are reset to
                    // an empty sequence; the member itself is kept.
                    var sourceInputMembers = Enumerable.Empty<IVariableDefinition>();
                    if (sourceInputs != null)
                    {
                        sourceInputMembers = ((ComplexTypeDefinition)sourceInputs.DataType).Variables;
                    }
                    // Target and source member types are both cast to ComplexTypeDefinition, so
                    // each member's DataType is expected to be that type.
                    targetComplexTypeDefinition.ResetVariables(sourceInputMembers);
                }
            }
        }

        /// <summary>
        /// Creates the complex type definition.
        /// </summary>
        private void CreateComplexTypeDefinition()
        {
            // The root type takes this definition's name, namespace and Id; each nested type is
            // keyed under the root's Id.
            var newTypeDefinition = new UntrackedTypeDefinition(this.Name, this.Namespace, this.Id);

            // An Inputs member is added only when there is at least one input parameter.
            if (this.InputParameters != null && this.InputParameters.Any())
            {
                // For a definition named Order the nested type is named OrderInputs, with an
                // identifier keyed "Inputs" under the root's Id.
                var inputType = new UntrackedTypeDefinition(
                    this.Name + "Inputs",
                    newTypeDefinition.Namespace,
                    CompoundIdentifier.CreateKeyed("Inputs", newTypeDefinition.Id));
                foreach (var inputParameter in this.InputParameters)
                {
                    // Each parameter becomes a member with the parameter's name and data type, in
                    // collection order.
                    inputType.AddMember(inputParameter.Name, inputParameter.DataType);
                }

                newTypeDefinition.AddMember("Inputs", inputType);
            }

            // Unlike inputs, the Outputs member is added whenever the collection exists, even when
            // it holds no parameters.
            if (this.OutputParameters != null)
            {
                var outputType = new UntrackedTypeDefinition(
                    this.Name + "Outputs",
                    newTypeDefinition.Namespace,
                    CompoundIdentifier.CreateKeyed("Outputs", newTypeDefinition.Id));
                foreach (var outputParameter in this.OutputParameters)
                {
                    outputType.AddMember(outputParameter.Name, outputParameter.DataType);
                }

                newTypeDefinition.AddMember("Outputs", outputType);
            }

            // Assigned only after the whole type is built, so other threads passing the unlocked
            // check in GetTypeDefinition see either null or the complete type.
            this.typeDefinition = newTypeDefinition;
        }
    }
}
