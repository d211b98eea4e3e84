using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Project;
using MiriRa.Entity;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;
using System.ComponentModel;
using System.Diagnostics;

namespace MiriRa.View
{
	public class MissingViewDefinition : MissingModelDefinition, IViewDefinition
	{
		readonly IEntityDefinition entityDefinition;
		readonly LibraryDco libraryDco;
		readonly List<ViewDefinitionRegion> viewDefinitionRegions;

		NamespaceInfo namespaceInfo;

		public event PropertyChangedEventHandler PropertyChanged;

		bool isClone;

		/// <summary>
		///   Indicates whether this instance is a clone.
		/// </summary>
		public bool IsClone
		{
			get { return isClone; }
			set
			{
				if (this.isClone == value) return;

				this.isClone = value;
				this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsClone)));
			}
		}

		bool isImmutable;

		/// <summary>
		///   Indicates whether this instance is editable.
		/// </summary>
		public bool IsImmutable
		{
			get { return isImmutable; }
			set
			{
				if (this.isImmutable == value) return;

				this.isImmutable = value;
				this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsImmutable)));
			}
		}

		/// <summary>
		/// 	Gets the localized qualified name.
		/// </summary>
		/// <value>The localized qualified name.</value>
		public string LocalizedQualifiedName { get { return this.Name; } }

		/// <summary>
		/// <para>Gets or sets the namespace info.</para>
		/// </summary>
		/// <value>The namespace.</value>
		public NamespaceInfo Namespace
		{
			get { return this.namespaceInfo ?? (this.namespaceInfo = new NamespaceInfo(new LazyLibraryDefinition(this.libraryDco), ModelType)); }
			set
			{
				if (this.Namespace == value) return;

				this.namespaceInfo = value;
				this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(QualifiedName)));
				this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(PropertyNamespace)));
				this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Namespace)));
			}
		}

		/// <summary>
		/// <para>Gets the qualified name.</para>
		/// </summary>
		/// <value>The qualified name.</value>
		public string QualifiedName
		{
			get { return this.Namespace != null ? this.Namespace.QualifyName(this.Name) : this.Name; }
		}

		public ComponentType ComponentType
		{
			get { return ComponentType.Model; }
		}

		/// <summary>
		/// <para>Gets the library definition.</para>
		/// </summary>
		/// <value>The library definition.</value>
		public ILibraryDefinition LibraryDefinition
		{
			get { return new LazyLibraryDefinition(this.libraryDco); }
		}

		/// <summary>
		/// 	Gets the persistence paths indicating where this model definition is persisted.
		/// </summary>
		/// <value>The persistence paths.</value>
		public PersistencePathDetailsDco PersistencePathDetails
		{
			get { return null; }
		}

		/// <summary>
		/// 	Gets the category this model definition is part of.
		/// </summary>
		/// <value>The category.</value>
		public Tag Category
		{
			get { return this.Tags?.FirstOrDefault(tag => tag.TagType == TagType.Category); }
		}

		string description;

		/// <summary>
		/// 	Gets or sets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get { return description; }
			set
			{
				if (string.Equals(this.description, value)) return;

				this.description = value;
				this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
			}
		}

		/// <summary>
		///   Gets a value indicating whether this instance has missing dependencies.
		/// </summary>
		/// <value><c>true</c> if this instance has missing dependencies; otherwise, <c>false</c>.</value>
		public bool HasMissingDependency => true;

		/// <summary>
		/// 	Indicates whether this instance is missing model.
		/// </summary>
		public bool IsMissingModel => true;

		/// <summary>
		///   Indicates whether this instance is a test model.
		/// </summary>
		public bool IsTestModel => false;

		/// <summary>
		/// 	Gets a collection holding the process properties of the view definition.
		/// </summary>
		/// <value>The process properties.</value>
		public ProcessPropertyCollection ProcessProperties
		{
			get { return this.entityDefinition.ProcessProperties; }
		}

		/// <summary>
		/// 	Gets a collection holding the property values of the view definition.
		/// </summary>
		/// <value>The properties.</value>
		public EntityDefinitionPropertyCollection Properties
		{
			get { return this.entityDefinition.Properties; }
		}

		/// <summary>
		///   Gets the namespace of the properties of the view, meaning the namespace under which the properties of this view will be available.
		/// </summary>
		/// <value>The property namespace.</value>
		public NamespaceInfo PropertyNamespace
		{
			get
			{
				var propertyNamespaceName = this.Name;
				if (Namespace.NamespaceExtension.IsNotEmpty())
				{
					propertyNamespaceName = string.Format("{0}.{1}", Namespace.NamespaceExtension, this.Name);
				}

				return new NamespaceInfo(propertyNamespaceName, this.LibraryDefinition, this.ModelType);
			}
		}

		string groupName;

		/// <summary>
		///   Gets or sets the name of the group.
		/// </summary>
		/// <value>The name of the group.</value>
		public string GroupName
		{
			get { return groupName; }
			set
			{
				if (string.Equals(this.groupName, value)) return;

				this.groupName = value;
				this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(GroupName)));
			}
		}

		/// <summary>
		/// 	Gets a value indicating whether this instance is a preview.
		/// </summary>
		/// <value><c>true</c> if this instance is a preview; otherwise, <c>false</c>.</value>
		public bool IsPreview
		{
			get { return false; }
		}

		/// <summary>
		/// 	Holds and manages the resources referenced by the view element
		/// </summary>
		/// <value>The resource references.</value>
		public ViewElementResourceReferenceCollection ResourceReferences
		{
			get { return null; }
		}

		ViewDefinitionProperties viewDefinitionProperties;

		/// <summary>
		/// 	Gets a collection of the properties of the view definition.
		/// </summary>
		public ViewDefinitionProperties ViewDefinitionProperties
		{
			get { return viewDefinitionProperties; }
			set
			{
				if (Equals(this.viewDefinitionProperties, value)) return;

				viewDefinitionProperties = value;
				this.RaisePropertyChanged(new PropertyChangedEventArgs(nameof(ViewDefinitionProperties)));
			}
		}

		/// <summary>
		///   Gets a collection holding the regions of the view.
		/// </summary>
		public ReadOnlyCollection<ViewDefinitionRegion> ViewDefinitionRegions
		{
			get { return this.viewDefinitionRegions.ToReadOnlyCollection(); }
		}

		/// <summary>
		///   Gets the view URL.
		/// </summary>
		public string ViewUrl
		{
			get { return string.Format("{0}{1}.{2}", ProjectDefinition.Current.DisplaySettings.DefaultContentPath, this.Name, Settings.Current.ViewContentFileExtension); }
		}

		/// <summary>
		/// 	Initializes a new instance of the <see cref = "MissingViewDefinition" /> class.
		/// </summary>
		public MissingViewDefinition(Identifier viewId, LibraryDco libraryDco, int missingModelIndex) : base(viewId, ModelType.View, missingModelIndex)
		{
			this.entityDefinition = new EntityDefinition(viewId, libraryDco);
			this.viewDefinitionRegions = new List<ViewDefinitionRegion>
			{
				new ViewDefinitionRegion(this, "Header", true),
				new ViewDefinitionRegion(this, "Region", true),
				new ViewDefinitionRegion(this, "Content", true),
				new ViewDefinitionRegion(this, "Footer", true)
			};
			this.ViewDefinitionProperties = new ViewDefinitionProperties();
			this.libraryDco = libraryDco;
		}

		/// <summary>
		/// 	Clones this instance.
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
			try
			{
				return new MissingViewDefinition(this.Id, this.libraryDco, MissingModelIndex)
				{
					IsClone = true
				};
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating clone of missing view [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// 	Updates the library of the model. This method can be used after copy/import.
		/// </summary>
		/// <param name="targetLibraryDefinition">The new target library.</param>
		public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
		{
		}

		/// <summary>
		/// 	Creates the type definition adapter.
		/// </summary>
		/// <param name="operatingContext">The operating context.</param>
		/// <returns></returns>
		public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
		{
			try
			{
				return new MissingViewTypeDefinitionAdapter(Id, operatingContext);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating type definition adapter for [{0}]", this);
				throw;
			}
		}

		public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
		{
		}

		/// <summary>
		/// 	Creates the instance of the view.
		/// </summary>
		/// <returns></returns>
		public TypeDefinitionInstance CreateInstance()
		{
			try
			{
				return null;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating instance for [{0}]", this);
				throw;
			}
		}

		public IViewElementContainerDefinition CreatePreviewWrapper(IOperatingContext operatingContext)
		{
			try
			{
				return null;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "creating preview wrapper for [{0}]", this);
				throw;
			}
		}

		public void RemoveDependency(IModelDefinition dependency)
		{
		}

		/// <summary>
		/// 	Retrieves all diagram nodes.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<ViewDiagramNode> RetrieveAllDiagramNodes()
		{
			yield break;
		}

		/// <summary>
		/// 	Retrieves the dependencies of this model definition on other model definitions.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<IModelDefinition> RetrieveDependencies()
		{
			try
			{
				yield break;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "retrieving dependencies for [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// 	Retrieves the field properties required by this view.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<ViewElementDiagramNodeFieldPropertyMap> RetrieveFieldProperties()
		{
			yield break;
		}

		/// <summary>
		/// 	Retrieves the field value providers of this view.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<IViewElementFieldValueProvider> RetrieveFieldValueProviders(bool includeElementPackContents)
		{
			yield break;
		}

		/// <summary>
		/// 	Retrieves the view element dependencies of this instance through all its regions / children.
		/// </summary>
		/// <returns></returns>
		public HashSet<IViewElementDefinition> RetrieveViewElementDependencies()
		{
			try
			{
				return new HashSet<IViewElementDefinition>();
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "retrieving element dependencies for [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// 	Retrieves the element pack dependencies of this view and all its children.
		/// </summary>
		/// <returns></returns>
		public HashSet<IViewElementPackDefinition> RetrieveViewElementPackDependencies()
		{
			try
			{
				return null;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "element pack dependencies for [{0}]", this);
				throw;
			}
		}

		/// <summary>
		/// Gets the qualified name of the diagram node.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>The fully qualified name.</returns>
		public string GetQualifiedName(ViewDiagramNode node)
		{
			try
			{
				return null;
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "getting region for node [{0}] in view [{1}]", node, this);
				throw;
			}
		}

		/// <summary>
		/// 	Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// 	A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			return string.Format("ModelType: {0}, Name: {1}, Namespace: {2}", ModelType, Name, Namespace);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PropertyChanged.Fody", "3.2.8.0")]
		protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			var propertyChanged = PropertyChanged;
			if (propertyChanged != null)
			{
				propertyChanged(this, eventArgs);
			}
		}
	}
}
