/*
 * Stands in for a SOAP service process model whose definition could not be loaded. It keeps only
 * the identifier, library record and missing-model index, and exposes the rest of the SOAP process
 * surface as settable properties or fixed answers. HasMissingDependency and IsMissingModel report
 * true, while type lookups, parameter retrieval and the type adapter return null or empty
 * sequences, so callers must handle those results. The namespace and library views are built from
 * the held library record on demand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.WebService.Interface;

namespace MiriRa.WebService
{
	public class MissingSoapServiceProcessDefinition : MissingModelDefinition, ISoapServiceProcessDefinition , IParametersProviderModelDefinition< SoapServiceProcessParameterCollection, SoapServiceProcessParameter >
	{
		#region Fields
		/// <summary>
		/// The only source for Namespace and LibraryDefinition, and it is passed unchanged to any
		/// clone.
		/// </summary>
		private readonly LibraryDco libraryDco;
		/// <summary>
		/// Backing field for Namespace, which stays null until the first read or set.
		/// </summary>
		private NamespaceInfo _namespace;
		#endregion

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Construction
		public MissingSoapServiceProcessDefinition( Identifier modelId, LibraryDco libraryDco, int missingModelIndex ) : base( modelId , ModelType.SoapServiceProcess , missingModelIndex )
		{
			this.libraryDco = libraryDco;

			// Both collections are created here, each given this instance, so
			// RetrieveInputOutputParameterTypes can enumerate them on a fresh placeholder.
			this.InputParameters = new SoapServiceProcessParameterCollection( this );
			this.OutputParameters = new SoapServiceProcessParameterCollection( this );
		}
		#endregion
		#region Properties

		/// <inheritdoc />
		public bool IsClone { get; set; }

		/// <inheritdoc />
		public bool IsImmutable { get; set; }

		public string LocalizedQualifiedName
		{
			get
			{
				// Returns the plain Name, not QualifiedName, so no namespace prefix is applied.
				return this.Name;
			}
		}

		public string Action { get; set; }

		public string ConfigurationName { get; set; }

		public string DefaultAddress { get; set; }

		public SoapServiceProcessParameterCollection InputParameters { get; set; }

		public string Method { get; set; }

		public SoapServiceProcessParameterCollection OutputParameters { get; set; }

		public string ReplyAction { get; set; }

		public string ServiceName { get; set; }

		public string ServiceNamespace { get; set; }

		public string SoapVersion { get; set; }

		public IServiceAddressProcessReference ServiceAddressProcessReference { get; set; }

		public bool IsSecureConnection
		{
			get
			{
				// False when DefaultAddress is null or not an absolute URI. Only the exact "https"
				// scheme counts as secure.
				return Uri.TryCreate( this.DefaultAddress, UriKind.Absolute, out var uri ) && uri.Scheme == Uri.UriSchemeHttps;
			}
		}

		public NamespaceInfo Namespace
		{
			get
			{
				// The first read builds a NamespaceInfo from the library record and model type and
				// caches it, so later reads return that same instance.
				return this._namespace ?? ( this._namespace = new NamespaceInfo( new LazyLibraryDefinition( this.libraryDco ), this.ModelType ) );
			}
			set
			{
				// Reading through the getter creates the lazy default before comparing. Assigning
				// null therefore clears the field, and the next read rebuilds the default.
				if ( this.Namespace == value )
				{
					return;
				}

				this._namespace = value;
			}
		}

		public string OperationStyle { get; set; }
		public string OperationUse { get; set; }

		public string QualifiedName
		{
			get
			{
				if ( this.Namespace != null )
				{
					// The lazy getter supplies a namespace even when none was assigned, so the
					// name is qualified by the library-derived default.
					return this.Namespace.QualifyName( this.Name );
				}

				return this.Name;
			}
		}

		public ComponentType ComponentType
		{
			get
			{
				// Returns the enum's zero value.
				return default( ComponentType );
			}
		}

		public ILibraryDefinition LibraryDefinition
		{
			get
			{
				// Wraps the record in a new LazyLibraryDefinition on every read, so two reads do
				// not return the same instance, unlike Namespace.
				return new LazyLibraryDefinition(this.libraryDco);
			}
		}

		public PersistencePathDetailsDco PersistencePathDetails
		{
			get
			{
				return null;
			}
		}

		public Tag Category
		{
			get
			{
				if ( this.Tags == null )
				{
					return null;
				}

				// Yields the first tag of type Category, or null when Tags is null or no tag
				// matches.
				return this.Tags.FirstOrDefault( tag => tag.TagType == TagType.Category );
			}
		}

		public string Description { get; set; }

		public bool HasMissingDependency
		{
			get
			{
				return true;
			}
		}

		public bool IsMissingModel
		{
			get
			{
				return true;
			}
		}

		public bool IsTestModel
		{
			get
			{
				return false;
			}
		}

		public IServiceReferenceDefinition ServiceReference { get; set; }
		public bool IsRenravelWebService { get; set; }

		public IDictionary<string, ITypeDefinition> InputParameterTypes
		{
			get
			{
				return null;
			}
		}

		public IDictionary<string, ITypeDefinition> OutputParameterTypes
		{
			get
			{
				return null;
			}
		}

		public IDictionary<string, ITypeDefinition> ValidInputParameterTypes
		{
			get
			{
				return null;
			}
		}

		public IDictionary<string, ITypeDefinition> ValidOutputParameterTypes
		{
			get
			{
				return null;
			}
		}

		public string SoapCategory { get; set; }
		public string MethodName { get; set; }
		public string BaseUrl { get; set; }

		public IEnumerable<SoapServiceProcessParameter> ValidInputs
		{
			get
			{
				return Enumerable.Empty<SoapServiceProcessParameter>();
			}
		}

		public IEnumerable<SoapServiceProcessParameter> ValidOutputs
		{
			get
			{
				return Enumerable.Empty<SoapServiceProcessParameter>();
			}
		}

		#endregion

		#region Public Members

		public object Clone()
		{
			try
			{
				// Only identity and library are carried over; settable properties such as Action
				// or DefaultAddress start unset on the copy, and IsClone marks it.
				return new MissingSoapServiceProcessDefinition( this.Id, this.libraryDco, this.MissingModelIndex ) { IsClone = true };
			}
			catch ( Exception ex )
			{
				// Logs with this instance's ToString text, then rethrows with the original stack
				// intact.
				ExceptionLogger.LogException( ex, "creating clone of missing soapService process definition [{0}]", this );
				throw;
			}
		}

		public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
		{
			;
		}

		public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
		{
			try
			{
				return null;
			}
			catch ( Exception ex )
			{
				ExceptionLogger.LogException( ex, "creating type definition [{0}]", this );
				throw;
			}
		}

		public void UpdateFrom( IModelDefinition sourceModelDefinition , IOperatingContext operatingContext )
		{
			;
		}

		public IComplexTypeDefinition GetTypeDefinition()
		{
			try
			{
				return null;
			}
			catch ( Exception ex )
			{
				ExceptionLogger.LogException( ex, "getting type definition [{0}]", this );
				throw;
			}
		}

		public IEnumerable< IProcessParameter > RetrieveInputOutputParameters()
		{
			try
			{
				return null;
			}
			catch ( Exception ex )
			{
				ExceptionLogger.LogException( ex, "getting input output parameters [{0}]", this );
				throw;
			}
		}

		public IEnumerable< IProcessParameter > RetrieveInputParameters()
		{
			try
			{
				return null;
			}
			catch ( Exception ex )
			{
				ExceptionLogger.LogException( ex, "getting input parameters [{0}]", this );
				throw;
			}
		}

		public IEnumerable< IProcessParameter > RetrieveOutputParameters()
		{
			try
			{
				return null;
			}
			catch ( Exception ex )
			{
				ExceptionLogger.LogException( ex, "getting output parameters [{0}]", this );
				throw;
			}
		}

		public IEnumerable<ITypeDefinition> RetrieveInputOutputParameterTypes()
		{
			try
			{
				var types = new HashSet<ITypeDefinition>();

				// The HashSet collapses repeats. For example, input A and output B that both use
				// the same string type yield one entry. The set's order is not guaranteed, and
				// empty collections give an empty set.
				types.AddRange( this.InputParameters.Select( parameter => parameter.DataType.InnerTypeDefinition ) );
				types.AddRange( this.OutputParameters.Select( parameter => parameter.DataType.InnerTypeDefinition ) );

				return types;
			}
			catch ( Exception ex )
			{
				ExceptionLogger.LogException( ex, "getting input out put types [{0}]", this );
				throw;
			}
		}
		

		public override string ToString()
		{
			// Namespace is formatted through its own ToString, and reading it here creates the
			// lazy default if none exists yet.
			return string.Format( "ModelType: {0}, Name: {1}, Namespace: {2}", this.ModelType, this.Name, this.Namespace );
		}
		#endregion
	}
}
