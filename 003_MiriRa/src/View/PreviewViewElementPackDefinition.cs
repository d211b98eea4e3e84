using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
  /// <summary>
  /// Represents the definition of a container of widget elements. 
  /// </summary>
  public class PreviewViewElementPackDefinition : IdentifierProvider, IViewElementPackDefinition
  {
    #region FIELDS

    private readonly IOperatingContext          mOperatingContext;
    private readonly IViewElementPackDefinition mViewElementPackDefinition;

    #endregion

    #region EVENTS

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Gets the unique identification of the container.
    /// </summary>
    public override Identifier Id
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.Id; }
    }

    public bool IsClone
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.IsClone; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (IsClone == value)
        {
          return;
        }

        mViewElementPackDefinition.IsClone = value;

        RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsClone)));
      }
    }

    public bool IsImmutable
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.IsImmutable; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (IsImmutable == value)
        {
          return;
        }

        mViewElementPackDefinition.IsImmutable = value;

        RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsImmutable)));
      }
    }

    public string DisplayName
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.DisplayName; }
    }

    public string LocalizedQualifiedName
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.LocalizedQualifiedName; }
    }

    public string Name
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.Name; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (string.Equals(Name, value))
        {
          return;
        }

        mViewElementPackDefinition.Name = value;

        RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Name)));
      }
    }

    public NamespaceInfo Namespace
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.Namespace; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (Namespace == value)
        {
          return;
        }

        mViewElementPackDefinition.Namespace = value;

        RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Namespace)));
      }
    }

    public NamespaceInfo PropertyNamespace
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.PropertyNamespace; }
    }

    public string QualifiedName
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.QualifiedName; }
    }

    public ComponentType ComponentType
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.ComponentType; }
    }

    public ILibraryDefinition LibraryDefinition
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.LibraryDefinition; }
    }

    public ModelType ModelType
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.ModelType; }
    }

    public PersistencePathDetailsDco PersistencePathDetails
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.PersistencePathDetails; }
    }

    public Tag Category
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return ((IModelDefinition)mViewElementPackDefinition).Category;
      }
    }

    public string Description
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return ((IModelDefinition)mViewElementPackDefinition).Description;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (string.Equals(Description, value))
        {
          return;
        }

        mViewElementPackDefinition.Description = value;

        RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Description)));
      }
    }
    
    public bool HasMissingDependency
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return ((IModelDefinition)mViewElementPackDefinition).HasMissingDependency;
      }
    }

    public bool IsMissingModel
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return ((IModelDefinition)mViewElementPackDefinition).IsMissingModel;
      }
    }

    public bool IsTestModel
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return ((IModelDefinition)mViewElementPackDefinition).IsTestModel;
      }
    }

    public TagCollection Tags
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return ((IModelDefinition)mViewElementPackDefinition).Tags;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (Equals(Tags, value))
        {
          return;
        }

        mViewElementPackDefinition.Tags = value;

        RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Tags)));
      }
    }

    public EntityDefinitionPropertyCollection Properties
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.Properties; }
    }

    public ProcessPropertyCollection ProcessProperties
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.ProcessProperties; }
    }

    public string GroupName
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.GroupName; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (string.Equals(GroupName, value))
        {
          return;
        }

        mViewElementPackDefinition.GroupName = value;

        RaisePropertyChanged(new PropertyChangedEventArgs(nameof(GroupName)));
      }
    }

    public bool IsPreview
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return true; }
    }

    public ViewElementResourceReferenceCollection ResourceReferences
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.ResourceReferences; }
    }

    public ViewDiagramModel ViewDiagramModel
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.ViewDiagramModel; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (Equals(ViewDiagramModel, value))
        {
          return;
        }

        mViewElementPackDefinition.ViewDiagramModel = value;

        RaisePropertyChanged(new PropertyChangedEventArgs(nameof(ViewDiagramModel)));
      }
    }

    public ViewElementPackDefinitionProperties ViewElementPackDefinitionProperties
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return mViewElementPackDefinition.ViewElementPackDefinitionProperties; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        if (Equals(ViewElementPackDefinitionProperties, value))
        {
          return;
        }

        mViewElementPackDefinition.ViewElementPackDefinitionProperties = value;

        RaisePropertyChanged(new PropertyChangedEventArgs(nameof(ViewElementPackDefinitionProperties)));
      }
    }

    #endregion

    #region (de)constructors

    [MethodImpl(MethodImplOptions.NoInlining)]
    public PreviewViewElementPackDefinition(IViewElementPackDefinition viewElementPackDefinition, IOperatingContext operatingContext)
    {
      mViewElementPackDefinition = viewElementPackDefinition;
      mOperatingContext          = operatingContext;
    }

    #endregion

    #region IEditableComponent implementation

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public object Clone()
    {
      try
      {
        return ((ICloneable)mViewElementPackDefinition).Clone();
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "cloning [{0}]", this);

        throw;
      }
    }

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
    {
      try
      {
        mViewElementPackDefinition.UpdateLibrary(targetLibraryDefinition);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "updating the target library to [{0}]", targetLibraryDefinition);

        throw;
      }
    }

    #endregion

    #region IComponentDefinition implementation

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
    {
      try
      {
        throw new NotSupportedException();
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "creating a type definition adapter for [{0}]", this);

        throw;
      }
    }

    #endregion

    #region IModelDefinition implementation

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
    {
      try
      {
        throw new NotSupportedException();
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "performing update of [{0}]", this);

        throw;
      }
    }

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public TypeDefinitionInstance CreateInstance()
    {
      try
      {
        return new TransientViewElementPackTypeDefinitionAdapter(this, mOperatingContext).CreateInstance();
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "creating an instance of [{0}]", this);

        throw;
      }
    }

    #endregion

    #region IViewElementContainerDefinition implementation

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IViewElementContainerDefinition CreatePreviewWrapper(IOperatingContext operatingContext)
    {
      try
      {
        throw new InvalidOperationException("Cannot create a preview wrapper of a preview.");
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "creating preview wrapper for [{0}]", this);

        throw;
      }
    }

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveDependency(IModelDefinition dependency)
    {
      try
      {
        mViewElementPackDefinition.RemoveDependency(dependency);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "removing dependency [{0}] from [{1}]", dependency, this);

        throw;
      }
    }

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerable<IModelDefinition> RetrieveDependencies()
    {
      try
      {
        return mViewElementPackDefinition.RetrieveDependencies();
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "retrieving dependencies for [{0}]", this);

        throw;
      }
    }

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerable<IViewElementFieldValueProvider> RetrieveFieldValueProviders(bool includeElementPackContents)
    {
      try
      {
        return mViewElementPackDefinition.RetrieveFieldValueProviders(includeElementPackContents);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "retrieving field value providers for [{0}]", this);

        throw;
      }
    }

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public HashSet<IViewElementPackDefinition> RetrieveViewElementPackDependencies()
    {
      try
      {
        return mViewElementPackDefinition.RetrieveViewElementPackDependencies();
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "retrieving element pack dependencies");

        throw;
      }
    }

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerable<ViewElementDiagramNodeFieldPropertyMap> RetrieveFieldProperties()
    {
      try
      {
        return mViewElementPackDefinition.RetrieveFieldProperties();
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "retrieving field properties");

        throw;
      }
    }

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public HashSet<IViewElementDefinition> RetrieveViewElementDependencies()
    {
      try
      {
        return mViewElementPackDefinition.RetrieveViewElementDependencies();
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "retrieving view element dependencies");

        throw;
      }
    }

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerable<ViewDiagramNode> RetrieveAllDiagramNodes()
    {
      try
      {
        return mViewElementPackDefinition.RetrieveAllDiagramNodes();
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "retrieving all diagram nodes for [{0}]", this);

        throw;
      }
    }

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IExtendedViewElementPackDefinition CreateExtension(Identifier identifier, LibraryDco libraryDco, NamespaceInfo namespaceInfo)
    {
      try
      {
        return CreateExtension(Name, identifier, libraryDco, namespaceInfo);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "creating extension for [{0}]", this);

        throw;
      }
    }

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IExtendedViewElementPackDefinition CreateExtension(string        extensionName,
                                                              Identifier    identifier,
                                                              LibraryDco    libraryDco,
                                                              NamespaceInfo namespaceInfo)
    {
      try
      {
        return mViewElementPackDefinition.CreateExtension(extensionName, identifier, libraryDco, namespaceInfo);
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "creating extension for [{0}]", this);

        throw;
      }
    }

    #endregion

    #region Cloning

    /// <exception cref="Exception"/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public object Clone(IOperatingContext operatingContext)
    {
      try
      {
        return ((ICloneable)mViewElementPackDefinition).Clone();
      }
      catch (Exception exception)
      {
        ExceptionLogger.LogException(exception, "cloning [{0}]", this);

        throw;
      }
    }

    #endregion

    #region Property change notification methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DebuggerNonUserCode]
    [GeneratedCode("PropertyChanged.Fody", "3.2.8.0")]
    protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
    {
      PropertyChanged?.Invoke(this, eventArgs);
    }

    #endregion
  }
}
