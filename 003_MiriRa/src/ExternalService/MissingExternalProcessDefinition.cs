/*
 * Serves as an external process definition whose real model is missing: it reports
 * HasMissingDependency and IsMissingModel as true. Its type, adapter and parameter retrieval
 * methods return null, and its update methods do nothing. Identity comes from the base class.
 * Library and namespace are derived from the library data passed in. Input and output collections
 * start empty and are owned by this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using PropertyChanged;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using MiriRa.WebService.Interface;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using ModelType = Renravel.Common.ModelType;
using ExceptionLogger = Renravel.Common.ExceptionLogger;

namespace MiriRa.ExternalService
{
	public class MissingExternalProcessDefinition : MissingModelDefinition, IExternalProcessDefinition
	{
		public event PropertyChangedEventHandler PropertyChanged;

		#region Instance Fields
		private readonly LibraryDco m_libraryDco;
		private NamespaceInfo m_namespace;
		#endregion Instance Fields

		#region Property Settings

		public bool IsClone { get; set; }

		public bool IsImmutable { get; set; }

		public string LocalizedQualifiedName => Name;

		public NamespaceInfo Namespace
		{
			// The first read creates a NamespaceInfo from a LazyLibraryDefinition over the stored
			// library data and this ModelType. That instance is cached in m_namespace for later
			// reads.
			get => m_namespace ?? (m_namespace = new NamespaceInfo(new LazyLibraryDefinition(m_libraryDco), ModelType));
			// Assigned values are discarded, so the namespace is always the one derived from the
			// library data.
			set { }
		}

		/// <summary>
		/// The Namespace getter creates an instance when none exists, so the name is qualified
		/// through it.
		/// </summary>
		public string QualifiedName => Namespace != null ? Namespace.QualifyName(Name) : Name;

		public ComponentType ComponentType => ComponentType.ExternalProcess;

		/// <summary>
		/// Each read wraps the library data in a new LazyLibraryDefinition. It is not the instance
		/// held inside Namespace.
		/// </summary>
		public ILibraryDefinition LibraryDefinition => new LazyLibraryDefinition(m_libraryDco);

		public PersistencePathDetailsDco PersistencePathDetails => null;

		/// <summary>
		/// Yields the first tag whose type is Category. It is null when Tags is null or no tag
		/// matches.
		/// </summary>
		public Tag Category => Tags?.FirstOrDefault(tag => tag.TagType == TagType.Category);

		public string Description { get; set; }

		public bool HasMissingDependency => true;

		public bool IsMissingModel => true;

		public bool IsTestModel => false;
		
		public string ExternalClassName { get; set; }

		public string ExternalMethodName { get; set; }

		public string ExternalNamespace { get; set; }

		public IExternalReferenceDefinition ExternalReference { get; set; }

		public ExternalProcessParameterCollection InputParameters { get; private set; }

		public ExternalProcessParameterCollection OutputParameters { get; private set; }

		#endregion Property Settings



		#region Constructors and Destructor

		/// <summary>
		/// The base receives ModelType.ExternalProcess. Both parameter collections are created
		/// empty with this instance as their owner.
		/// </summary>
		public MissingExternalProcessDefinition(
			Identifier modelId, LibraryDco libraryDco, int missingModelIndex)
			: base(modelId, ModelType.ExternalProcess, missingModelIndex)
		{
			m_libraryDco = libraryDco;

			InputParameters = new ExternalProcessParameterCollection(this);
			OutputParameters = new ExternalProcessParameterCollection(this);
		}

		#endregion Constructors and Destructor

		#region Methods
		public object Clone()
		{
			try
			{
				// A clone keeps the id, library data and missing-model index, and is marked with
				// IsClone. Description, the External properties and any parameters are not carried
				// over, because the new instance gets fresh empty collections.
				return new MissingExternalProcessDefinition(Id, m_libraryDco, MissingModelIndex) {IsClone = true};
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "creating clone of missing external process definition [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// Does nothing: the library comes only from the data given to the constructor.
		/// </summary>
		public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
		{
		}

		/// <summary>
		/// Returns null, so callers must handle the absence of an adapter.
		/// </summary>
		public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
		{
			try
			{
				return null;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "creating type definition [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// Ignores the source definition; nothing on this instance changes.
		/// </summary>
		public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
		{
		}

		/// <summary>
		/// Returns null in place of a complex type definition.
		/// </summary>
		public IComplexTypeDefinition GetTypeDefinition()
		{
			try
			{
				return null;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "getting type definition [{0}]", this);
				throw;
			}
		}
		
		/// <summary>
		/// Returns null rather than an empty sequence, even though InputParameters and
		/// OutputParameters exist. The same holds for the two methods below.
		/// </summary>
		public IEnumerable<IProcessParameter> RetrieveInputOutputParameters()
		{
			try
			{
				return null;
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
				return null;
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
				return null;
			}
			catch (Exception exception)
			{
				ExceptionLogger.LogException(exception, "getting output parameters [{0}]", this);
				throw;
			}
		}
		
		/// <summary>
		/// Reading Namespace here creates and caches it if it has not been read yet.
		/// </summary>
		public override string ToString() =>
			$"ModelType: {ModelType}, Name: {Name}, Namespace: {Namespace}";

		#endregion Methods
	}
}
