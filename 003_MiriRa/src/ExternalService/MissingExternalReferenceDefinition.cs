/*
 * Stands in for an external reference model that could not be found, built from an identifier, a
 * library record and an index passed to the MissingModelDefinition base. Most definition members
 * return fixed answers (missing, not a test model, no persistence path, default component type,
 * null type adapter), and the update methods do nothing. The settable flags and values raise
 * PropertyChanged only when the value actually changes. Namespace is built lazily from the library
 * record and model type. Clone produces a fresh instance with the same id, library record and
 * index, marked as a clone, without copying other state.
 */
namespace MiriRa.ExternalService
{
	using System.ComponentModel;
	using System;
	using System.Linq;

	using Common;
	using Renravel.Common;
	using Renravel.Common.Configuration;
	using Renravel.Common.Identifiers;
	using Renravel.Dal.Interface.DataCarrier;
	using Renravel.Dal.Interface.DataCarrier.Project;
	using DataTransfer;
	using BoundedContext;
	using Project;
	using Renravel.Common.Utility;
	using Renravel.Common.Utility.ExternalBehavior.ExternalReference;
	using Renravel.Common.Attribute;

	public class MissingExternalReferenceDefinition : MissingModelDefinition, IExternalReferenceDefinition
	{
		/// <summary>
		/// Raises PropertyChanged with a new args object; the null-conditional invoke makes this a
		/// no-op when there are no subscribers.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
		    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private readonly LibraryDco m_LibraryDco;

		private TypeDefinition.NamespaceInfo m_Namespace;

		#region PropertyChanged Property

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		#endregion PropertyChanged Property
        #region IsClone Setting Property

		private bool m_IsClone;

		public bool IsClone
		{
			get { return this.m_IsClone; }
			set
			{
				// Writing the current value returns early, so no notification fires for an
				// unchanged flag.
				if (this.m_IsClone == value)
				{
					return;
				}

				this.m_IsClone = value;
				
				this.OnPropertyChanged(ModelDefinitionPropertyArguments.IsClone);
			}
		}

		#endregion IsClone Setting Property

        #region IsImmutable Setting Property

		private bool m_IsImmutable;

		public bool IsImmutable
		{
			get { return this.m_IsImmutable; }
			set
			{
				if (this.m_IsImmutable == value)
				{
					return;
				}

				this.m_IsImmutable = value;
				
				this.OnPropertyChanged(ModelDefinitionPropertyArguments.IsImmutable);
			}
		}

		#endregion IsImmutable Setting Property
        #region LocalizedQualifiedName Property

		public string LocalizedQualifiedName
		{
			get { return this.Name; }
		}

		#endregion LocalizedQualifiedName Property
		#region Namespace Property

		public TypeDefinition.NamespaceInfo Namespace
		{
			// The lazily built namespace wraps the library record in a new LazyLibraryDefinition
			// and is cached, whereas PropertyNamespace and LibraryDefinition build new instances
			// on every read.
			get { return this.m_Namespace ?? (this.m_Namespace = new TypeDefinition.NamespaceInfo(new LazyLibraryDefinition(this.m_LibraryDco), this.ModelType)); }
			set
			{
				// The setter stores the value and raises change notifications only when the
				// value differs from the current one, and that read creates the cached default if
				// none exists yet.
				if (this.Namespace == value)
				{
					return;
				}

				this.m_Namespace = value;

				// Both names are announced because QualifiedName is derived from Namespace.
				this.OnPropertyChanged(ModelDefinitionPropertyArguments.QualifiedName);
				this.OnPropertyChanged(ModelDefinitionPropertyArguments.Namespace);
			}
		}

		#endregion Namespace Property
		#region PropertyNamespace Property

		public TypeDefinition.NamespaceInfo PropertyNamespace
		{
			get { return new TypeDefinition.NamespaceInfo(Name, LibraryDefinition, ModelType); }
		}

		#endregion PropertyNamespace Property
        #region NonStandardReferenceName Property

		public string NonStandardReferenceName
		{
			get { return Name; }
		}

		#endregion NonStandardReferenceName Property
		#region QualifiedName Property

		public string QualifiedName
		{
			get
			{
				if (this.Namespace != null)
				{
					return this.Namespace.QualifyName(Name);
				}

				return Name;
			}
		}

		#endregion QualifiedName Property
        #region ComponentType Property

		public ComponentType ComponentType
		{
			get { return default(ComponentType); }
		}

		#endregion ComponentType Property
		#region LibraryDefinition Property

		public ILibraryDefinition LibraryDefinition
		{
			get { return new LazyLibraryDefinition(this.m_LibraryDco); }
		}

		#endregion LibraryDefinition Property
        #region PersistencePathDetails Property

		public PersistencePathDetailsDco PersistencePathDetails
		{
			get { return null; }
		}

		#endregion PersistencePathDetails Property
        #region Category Property

		public Taxonomy.Tag Category
		{
			// Returns the first tag whose type is Category, or null when Tags is null or holds no
			// such tag.
			get { return Tags?.FirstOrDefault(tag => tag.TagType == Taxonomy.TagType.Category); }
		}

		#endregion Category Property
        #region Description Setting Property

		private string m_Description;

		public string Description
		{
			get { return this.m_Description; }
			set
			{
				// The ordinal comparison treats a change in letter case alone as a change and
				// raises a notification, while two nulls count as equal.
				if (String.Equals(this.m_Description, value, StringComparison.Ordinal))
				{
					return;
				}

				this.m_Description = value;
				
				this.OnPropertyChanged(ModelDefinitionPropertyArguments.Description);
			}
		}

		#endregion Description Setting Property
		#region HasMissingDependency Property

		/// <summary>
		/// HasMissingDependency and IsMissingModel both report true for every instance of this
		/// type.
		/// </summary>
		public bool HasMissingDependency
		{
			get { return true; }
		}

		#endregion HasMissingDependency Property
		#region IsMissingModel Property

		public bool IsMissingModel
		{
			get { return true; }
		}

		#endregion IsMissingModel Property
		#region IsTestModel Property

		public bool IsTestModel
		{
			get { return false; }
		}

		#endregion IsTestModel Property
        #region Dependencies Setting Property

		private ExternalReferenceDependencyCollection m_Dependencies;

		public ExternalReferenceDependencyCollection Dependencies
		{
			get { return this.m_Dependencies; }
			private set
			{
				// This static Equals handles null on either side before using the collection's own
				// equality.
				if (Equals(this.m_Dependencies, value))
				{
					return;
				}

				this.m_Dependencies = value;
				
				this.OnPropertyChanged(ModelDefinitionPropertyArguments.Dependencies);
			}
		}

		#endregion Dependencies Setting Property
		#region Reference Setting Property

		private IExternalReferenceResource m_Reference;

		public IExternalReferenceResource Reference
		{
			get { return this.m_Reference; }
			set
			{
				if (Equals(this.m_Reference, value))
				{
					return;
				}

				this.m_Reference = value;
				
				this.OnPropertyChanged(ModelDefinitionPropertyArguments.Reference);
			}
		}

		#endregion Reference Setting Property

		public MissingExternalReferenceDefinition(Identifier modelId, LibraryDco libraryDco, int missingModelIndex)
			: base(modelId, ModelType.ExternalReference, missingModelIndex)
		{
			this.m_LibraryDco = libraryDco;
			// The dependency collection is created once here and receives this instance; the
			// private setter means callers cannot replace it afterwards.
			this.Dependencies = new ExternalReferenceDependencyCollection(this);
		}

		public object Clone()
		{
			try
			{
				// The clone receives only the id, library record and missing-model index;
				// Description, Reference, IsImmutable and any assigned namespace are not copied.
				var clone = new MissingExternalReferenceDefinition(this.Id, this.m_LibraryDco, this.MissingModelIndex)
				{
					IsClone = true
				};
				return clone;
			}
			catch (Exception exception)
			{
                ExceptionLogger.LogException(exception, "creating clone of missing external reference definition [{0}]", this);
				throw;
			}
		}

		public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
		{
		}

		public TypeDefinition.TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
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

		public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
		{
		}

		public override string ToString()
		{
			// Reading Namespace here creates and caches the default namespace if none exists yet.
			return $"ModelType: {ModelType}, Name: {Name}, Namespace: {Namespace}";
		}

		#region Notification Methods

		[NotifyPropertyChangedInvocator]
		protected void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
		{
			// Copying the handler to a local before invoking keeps the null check and the call on
			// the same delegate even if a subscriber detaches in between.
			var handler = PropertyChanged;
			handler?.Invoke(this, eventArgs);
		}

		#endregion Notification Methods
    }
}
