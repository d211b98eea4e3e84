using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.TypeDefinition;
using System.ComponentModel;
using PropertyChanged;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MiriRa.WebService
{
	/// <summary>
	/// A definition for a missing gRPC service process definition.
	/// </summary>
	public class MissingGrpcServiceProcessDefinition : MissingModelDefinition, IGrpcServiceProcessDefinition
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The underlying library data carrier object.
		/// </summary>
		private readonly LibraryDco libraryDco;

		/// <summary>
		/// Backing field for property <see cref="Namespace"/>
		/// </summary>
		private NamespaceInfo namespaceInfo;

		#region Construction

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="modelId">The model identifier.</param>
		/// <param name="libraryDco">The data carrier object for the library to which this gRPC definition belongs.</param>
		/// <param name="missingModelIndex">The index for this missing model.</param>
		public MissingGrpcServiceProcessDefinition(Identifier modelId, LibraryDco libraryDco, int missingModelIndex)
			: base(modelId, ModelType.WebServiceProcess, missingModelIndex)
		{
			// The library data carrier is stored as given. It is used later, on demand, to build
			// the lazy library definition and the default namespace.
			this.libraryDco = libraryDco;

			// Both collections are given this instance as owner. They are created here so that
			// code enumerating InputParameters or OutputParameters on a new instance sees empty
			// collections rather than null.
			InputParameters = new GrpcServiceProcessParameterCollection(this);
			OutputParameters = new GrpcServiceProcessParameterCollection(this);
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>The clone of this instance.</returns>
		public object Clone()
		{
			try
			{
				// The clone shares the identifier, library data carrier and missing model index
				// with this instance, and only IsClone is set. Name, addresses, category strings
				// and parameters are not copied, and the clone gets its own empty parameter
				// collections from the constructor.
				return new MissingGrpcServiceProcessDefinition(this.Id, this.libraryDco, MissingModelIndex)
				{
					IsClone = true
				};
			}
			catch (Exception e)
			{
				// The message passes this instance as an argument, so ToString runs and the log
				// shows the model type, name and namespace. Reading the namespace can create and
				// cache it as a side effect.
				ExceptionLogger.LogException(e, "creating clone of missing gRPC service process definition [{0}]", this);
				// A bare throw keeps the original stack trace for callers.
				throw;
			}
		}
		#endregion //Construction

		#region ILibraryComponent Implementation

		/// <summary>
		/// Updates the library information to point at the newly assigned library.
		/// </summary>
		/// <param name="targetLibraryDefinition">The new library for the WebService.</param>
		public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
		{
			/* no specific implementation */
		}
		#endregion ILibraryComponent Implementation

		#region IModel Implementation

		#region IEditableComponent Implementation

		/// <summary>
		/// Creates a type definition adapter from this instance.
		/// </summary>
		/// <param name="operatingContext"></param>
		/// <returns>The type definition adapter.</returns>
		public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
		{
			// The same log-and-rethrow shape as the other members is kept, so any exception raised
			// here is recorded together with this instance before it propagates.
			try
			{
				// A missing definition has no type information, so callers always receive null
				// here and must handle that.
				return null;
			}
			catch (Exception e)
			{
				// The message includes this instance, so the log shows the model type, name and
				// namespace through ToString.
				ExceptionLogger.LogException(e, "creating type definition [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// Updates this gRPC service process definition from the source gRPC service process definition.
		/// </summary>
		/// <param name="sourceModelDefinition">The service process definition to be updated from.</param>
		/// <param name="operatingContext"></param>
		public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
		{
			/* no specific implementation */
		}
		#endregion IEditableComponent Implementation

		#region ITypeProvider Implementation

		/// <summary>
		/// Gets the type definition.
		/// </summary>
		/// <returns>The type definition for this instance.</returns>
		public IComplexTypeDefinition GetTypeDefinition()
		{
			// The same log-and-rethrow shape is used here. The log entry includes this instance
			// through ToString.
			try
			{
				// Always null, for the same reason as CreateTypeDefinitionAdapter.
				return null;
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "getting type definition [{0}]", this);
				throw;
			}
		}
		#endregion ITypeProvider Implementation
		#endregion IModel Implementation

		#region IWebServiceProcessDefinition Implementation

		/// <summary>
		/// Retrieves the input and output parameters.
		/// </summary>
		/// <returns>The input and output parameters.</returns>
		public IEnumerable<IProcessParameter> RetrieveInputOutputParameters()
		{
			// The same log-and-rethrow shape is used here.
			try
			{
				// Always null, even though InputParameters and OutputParameters exist. Callers
				// must treat null as "no parameters".
				return null;
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "getting input output parameters [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// Retrieves the input parameters.
		/// </summary>
		/// <returns>The input parameters.</returns>
		public IEnumerable<IProcessParameter> RetrieveInputParameters()
		{
			// The same log-and-rethrow shape is used here.
			try
			{
				// Always null, whatever InputParameters holds.
				return null;
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "getting input parameters [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// Retrieves the output parameters.
		/// </summary>
		/// <returns>The output parameters.</returns>
		public IEnumerable<IProcessParameter> RetrieveOutputParameters()
		{
			// The same log-and-rethrow shape is used here.
			try
			{
				// Always null, whatever OutputParameters holds.
				return null;
			}
			catch (Exception e)
			{
				ExceptionLogger.LogException(e, "getting output parameters [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// Retrieves the input and output parameter types.
		/// </summary>
		/// <returns>The input and output parameter types.</returns>
		public IEnumerable<ITypeDefinition> RetrieveInputOutputParameterTypes()
		{
			// Unlike the other Retrieve methods, this one reads the live parameter collections. It
			// therefore reflects whatever has been added to them or assigned through their
			// setters.
			try
			{
				HashSet<ITypeDefinition> inputOutputParameterTypes = new HashSet<ITypeDefinition>();
				// A HashSet is used so that a type shared by several parameters appears once. For
				// example, inputs of types A and B plus an output of type A give the set {A, B}.
				// The order of the result is not defined.
				inputOutputParameterTypes.AddRange(InputParameters.Select(parameter => parameter.DataType.InnerTypeDefinition));
				// Outputs are added after inputs, but duplicates across both lists are dropped all
				// the same. Both collections are created in the constructor, so on a fresh
				// instance this returns an empty set.
				inputOutputParameterTypes.AddRange(OutputParameters.Select(parameter => parameter.DataType.InnerTypeDefinition));

				// The HashSet is returned as it is, so each call builds a new set, and changes
				// made by callers do not affect this instance.
				return inputOutputParameterTypes;
			}
			catch (Exception e)
			{
				// A parameter whose DataType is null fails inside the Select calls. The failure is
				// logged with this instance and rethrown unchanged.
				ExceptionLogger.LogException(e, "getting input out put types [{0}]", this);
				throw;
			}
		}
		#endregion IWebServiceProcessDefinition Implementation

		#region IServiceProcessDefinition Implementation

		/// <summary>
		/// Simple string representation
		/// </summary>
		/// <returns>The model type, name and namespace of this IModel.</returns>
		public override string ToString()
		{
			// The current culture is passed to string.Format. Because Namespace is read here,
			// calling ToString creates the cached namespace if it does not exist yet.
			return string.Format(CultureInfo.CurrentCulture, "ModelType: {0}, Name: {1}, Namespace: {2}", ModelType, Name, Namespace);
		}
		#endregion IServiceProcessDefinition Implementation

		#region IDocumentItem Implementation
		#region Property
		#region QualifiedName
		/// <summary>
		/// Gets the qualified name of this model.
		/// </summary>
		/// <value>The qualified name of the model.</value>
		public string QualifiedName => this.Namespace?.QualifyName(Name) ?? Name;
		#endregion // QualifiedName

		#endregion Property
		#endregion IDocumentItem Implementation

		#region IComponentDefinition implementation
		#region Property
		#region ComponentType
		/// <summary>
		/// Gets the component type.
		/// </summary>
		/// <value>The component type.</value>
		public ComponentType ComponentType => ComponentType.ComplexType;
		#endregion ComponentType

		#region LibraryDefinition
		/// <summary>
		/// Gets the associated information of the library.
		/// </summary>
		/// <value>The associated information of the library.</value>
		public ILibraryDefinition LibraryDefinition => new LazyLibraryDefinition(this.libraryDco);

		#endregion

		#region PersistencePathDetails
		/// <summary>
		/// Gets the details of the persistence path to the library item.
		/// </summary>
		/// <value>The details of the persistence path to the library item.</value>
		public PersistencePathDetailsDco PersistencePathDetails => null;

		#endregion

		#region Category
		/// <summary>
		/// Gets the category (if any) associated with this model.
		/// </summary>
		/// <value>The category (if any) associated with this model.</value>
		public Taxonomy.Tag Category => Tags?.FirstOrDefault(t => t.TagType == Taxonomy.TagType.Category);
		#endregion // Category

		#region Description
		/// <summary>
		/// Gets or sets the description of this instance.
		/// </summary>
		/// <value>The description of this instance.</value>
		public string Description { get; set; }
		#endregion // Description
		#endregion Property
		#endregion IComponentDefinition implementation

		#region IMissingModelDefinition Implementation
		#region Property
		#region HasMissingDependency
		/// <summary>
		/// Gets whether this missing web service process has a missing dependency.
		/// </summary>
		/// <value>Whether any of the dependencies are missing.</value>
		public bool HasMissingDependency => true;
		#endregion HasMissingDependency
		#endregion Property
		#endregion IMissingModelDefinition Implementation

		#region IWebServiceProcessDefinition Implementation
		#region Property
		#region ServiceReference
		/// <summary>
		/// Gets or sets the reference to the web service associated with this process.
		/// </summary>
		/// <value>The reference to the web service associated with this process.</value>
		public IServiceReferenceDefinition ServiceReference { get; set; }
		#endregion // ServiceReference

		#region IsRenravelWebService

		/// <summary>
		/// Gets or sets whether the web service to which this process belongs is a Renravel web service.
		/// </summary>
		/// <value>Whether the web service to which this process belongs is a Renravel web service.</value>
		public bool IsRenravelWebService { get; set; }
		#endregion // IsRenravelWebService

		#region Action
		/// <summary>
		/// Gets or sets the action of this process.
		/// </summary>
		/// <value>The action of this process.</value>
		public string Action { get; set; }
		#endregion // Action

		#region ServiceAddressProcessReference
		/// <summary>
		/// Gets or sets the reference to the service address process.
		/// </summary>
		/// <value>The reference to the service address process.</value>
		public IServiceAddressProcessReference ServiceAddressProcessReference { get; set; }
		#endregion // ServiceAddressProcessReference

		#region OperationStyle
		/// <summary>
		/// Gets or sets the operation style.
		/// </summary>
		/// <value>The operation style.</value>
		public string OperationStyle { get; set; }
		#endregion // OperationStyle

		#region OperationUse
		/// <summary>
		/// Gets or sets the operation use.
		/// </summary>
		/// <value>The operation use.</value>
		public string OperationUse { get; set; }
		#endregion // OperationUse

		#region InputParameterTypes
		/// <summary>
		/// Gets the input parameter types.
		/// </summary>
		/// <value>The input parameter types.</value>
		public IDictionary<string, ITypeDefinition> InputParameterTypes => null;
		#endregion // InputParameterTypes

		#region OutputParameterTypes
		/// <summary>
		/// Gets the output parameter types.
		/// </summary>
		/// <value>The output parameter types.</value>
		public IDictionary<string, ITypeDefinition> OutputParameterTypes => null;
		#endregion // OutputParameterTypes

		#region ValidInputParameterTypes
		/// <summary>
		/// Gets the valid input parameter types.
		/// </summary>
		/// <value>The valid input parameter types.</value>
		public IDictionary<string, ITypeDefinition> ValidInputParameterTypes => null;

		#endregion // ValidInputParameterTypes

		#region ValidOutputParameterTypes
		/// <summary>
		/// Gets the valid output parameter types.
		/// </summary>
		/// <value>The valid output parameter types.</value>
		public IDictionary<string, ITypeDefinition> ValidOutputParameterTypes => null;
		#endregion // ValidOutputParameterTypes
		#endregion Property
		#endregion IWebServiceProcessDefinition Implementation

		#region IServiceProcessDefinition implementation
		#region Property
		#region Name
		/// <summary>
		/// Gets or sets the name of the process.
		/// </summary>
		/// <value>The name of the process.</value>
		public string Name { get; set; }

		#endregion // Name

		#region LocalizedQualifiedName
		/// <summary>
		/// Gets the qualified name of this model.
		/// </summary>
		/// <value>The qualified name of the model.</value>
		public string LocalizedQualifiedName => Name;
		#endregion // LocalizedQualifiedName

		#region GrpcCategory
		/// <summary>
		/// Gets or sets the grpc Category for which this service process exists.
		/// </summary>
		/// <value>The grpc Category for which this service process exists.</value>
		public string GrpcCategory { get; set; }
		#endregion // GrpcCategory

		#region Method
		/// <summary>
		/// Gets or sets the Method to which this service process belongs.
		/// </summary>
		/// <value>The Method to which this service process belongs.</value>
		public string Method { get; set; }
		#endregion // Method

		#region MethodName
		/// <summary>
		/// Gets or sets the Method name to which this service process belongs.
		/// </summary>
		/// <value>The Method name to which this service process belongs.</value>
		public string MethodName { get; set; }
		#endregion // MethodName

		#region BaseUrl
		/// <summary>
		/// Gets or sets the base url
		/// </summary>
		/// <value>base url.</value>
		public string BaseUrl { get; set; }
		#endregion // BaseUrl

		#endregion Property
		#endregion IServiceProcessDefinition implementation

		#region IGrpcServiceProcessDefinition Implementation

		#region Property
		#region InputParameters
		/// <summary>
		/// Gets or sets the input parameters.
		/// </summary>
		/// <value>
		/// The input parameters.
		/// </value>
		public GrpcServiceProcessParameterCollection InputParameters { get; set; }

		/// <summary>
		/// Gets the valid input parameters.
		/// </summary>
		public IEnumerable<GrpcServiceProcessParameter> ValidInputs { get { return Enumerable.Empty<GrpcServiceProcessParameter>(); } }
		#endregion // InputParameters

		#region OutputParameters
		/// <summary>
		/// Gets or sets the output parameters.
		/// </summary>
		/// <value>
		/// The output parameters.
		/// </value>
		public GrpcServiceProcessParameterCollection OutputParameters { get; set; }

		/// <summary>
		/// Gets the valid output parameters.
		/// </summary>
		public IEnumerable<GrpcServiceProcessParameter> ValidOutputs { get { return Enumerable.Empty<GrpcServiceProcessParameter>(); } }
		#endregion // OutputParameters

		#region DefaultAddress
		/// <summary>
		/// Gets or sets the default address location of the underlying service to which this process belongs.
		/// </summary>
		public string DefaultAddress { get; set; }
		#endregion

		#region IsMissingModel
		///<summary>
		/// Gets whether the IModel is a missing model or not.
		/// </summary>
		/// <value>Whether the IModel is a missing model or not.</value>
		public bool IsMissingModel => true;
		#endregion // IsMissingModel

		#region IsTestModel
		///<summary>
		/// Gets whether the IModel is being used for testing or not.
		/// </summary>
		/// <value>Whether the IModel is a used for testing or not.</value>
		public bool IsTestModel => false;
		#endregion // IsTestModel

		#region IsSecureConnection        
		/// <summary>
		/// Gets whether the process will make a secure connection.
		/// </summary>
		/// <value>Whether the process will make a secure connection.</value>
		public bool IsSecureConnection => Uri.TryCreate(this.DefaultAddress, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttps;
		#endregion IsSecureConnection

		#region ServiceName
		/// <summary>
		/// Gets or sets the name of the service to which this process belongs.
		/// </summary>
		/// <value>The name of the service to which this process belongs.</value>
		public string ServiceName { get; set; }
		#endregion // ServiceName

		#region GrpcServiceName
		/// <summary>
		/// Gets or sets the Grpc service name to which this service process belongs.
		/// </summary>
		/// <value>The Grpc service name to which this service process belongs.</value>
		public string GrpcServiceName { get; set; }
		#endregion // GrpcServiceName

		#region ServiceNamespace
		/// <summary>
		/// Gets or sets the namespace of the service to which this process belongs.
		/// </summary>
		/// <value>The namespace of the service to which this process belongs.</value>
		public string ServiceNamespace { get; set; }

		#endregion // ServiceNamespace
		#endregion Property
		#endregion IGrpcServiceProcessDefinition Implementation

		#region IModelDefinition implementation
		#region Property
		#region ModelId
		/// <summary>
		/// Gets the identifier for the model.
		/// </summary>
		/// <value>The model identifier.</value>
		public Identifier ModelId => Id;
		#endregion // ModelId

		#region Namespace
		/// <summary>
		/// Gets or sets the type namespace.
		/// </summary>
		/// <value>The type namespace.</value>
		public NamespaceInfo Namespace
		{
			// The namespace is created on first read and cached in the backing field, so every
			// later read returns the same instance. It wraps the library data carrier in a new
			// LazyLibraryDefinition rather than reusing the one LibraryDefinition returns, because
			// that property builds a fresh wrapper on every call.
			get => this.namespaceInfo ?? (this.namespaceInfo = new NamespaceInfo(new LazyLibraryDefinition(this.libraryDco), ModelType));

			set
			{
				// Reading Namespace here goes through the getter, so the first set on a new
				// instance also creates and caches the default namespace before the comparison.
				if (Namespace == value)
				{
					return;
				}

				this.namespaceInfo = value;
			}
		}

		#endregion // Namespace

		#region ModelType
		/// <summary>
		/// Gets the type of the model.
		/// </summary>
		/// <value>The type of the model.</value>
		public ModelType ModelType => ModelType.WebServiceProcess;
		#endregion // ModelType

		#region IsClone
		/// <summary>
		/// Gets or sets whether this instance is a clone or not.
		/// </summary>
		/// <value>Whether this instance is a clone or not.</value>
		public bool IsClone
		{
			// This is false by default. Within this class it is set to true only by Clone.
			get;
			set;
		}
		#endregion // IsClone

		#region IsImmutable
		/// <summary>
		/// Gets or sets whether this instance is immutable (indicating a lock is required to modify properties) or not.
		/// </summary>
		/// <value>Whether this instance is immutable or not.</value>
		public bool IsImmutable
		{
			// This is false by default, and nothing in this class reads or changes it.
			get;
			set;
		}
		#endregion // IsImmutable
		#endregion Property
		#endregion IModelDefinition implementation
	}
}
