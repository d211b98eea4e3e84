using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ComponentModel;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Generated code.")]
    public class MissingViewElementPackDefinition : MissingModelDefinition, IViewElementPackDefinition, INotifyPropertyChanged
    {
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Generated Code")]
        readonly IEntityDefinition entityDefinition;

        readonly LibraryDco libraryDco;
        NamespaceInfo namespaceInfo;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        bool isClone;

        public bool IsClone
        {
            get
            {

                return isClone;
            }
            set
            {
                if (isClone != value)
                {
                    {
                        isClone = value;
                        OnPropertyChanged(t_PropertyChangedEventArgs.IsClone);
                    }
                }
            }
        }

        bool isImmutable;

        public bool IsImmutable
        {
            get
            {

                return isImmutable;
            }
            set
            {
                if (isImmutable != value)
                {
                    {
                        isImmutable = value;
                        OnPropertyChanged(t_PropertyChangedEventArgs.IsImmutable);
                    }
                }
            }
        }

        public string LocalizedQualifiedName
        {
            get { return Name; }
        }

        public NamespaceInfo Namespace
        {
            get
            {
                return namespaceInfo ?? (namespaceInfo = new NamespaceInfo(libraryDco.Name, new LazyLibraryDefinition(libraryDco), ModelType));
            }
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Generated Code")]
            set
            {
                if (!(Namespace == value))
                {
                    {
                        namespaceInfo = value;
                        OnPropertyChanged(t_PropertyChangedEventArgs.QualifiedName);
                        OnPropertyChanged(t_PropertyChangedEventArgs.PropertyNamespace);
                        OnPropertyChanged(t_PropertyChangedEventArgs.Namespace);
                    }
                }
            }
        }

        public string QualifiedName
        {
            get
            {
                if (!Equals(Namespace , null))
                {
                    {
                        return Namespace.QualifyName(Name);
                    }
                }
                else
                {
                    return Name;
                }
            }
        }

        public ComponentType ComponentType { get { return ComponentType.ElementPack; } }

        public ILibraryDefinition LibraryDefinition { get { return new LazyLibraryDefinition(libraryDco); } }

        public PersistencePathDetailsDco PersistencePathDetails { get { return null; } }

        public Tag Category
        {
            get
            {
                if (Equals(Tags , null)) return null;

                return Tags.FirstOrDefault(tag => tag.TagType == TagType.Category);
            }
        }

        string description;

        public string Description
        {
            get
            {

                return description;
            }
            set
            {
                if (!string.Equals(description , value, StringComparison.Ordinal))
                {
                    {
                        description = value;
                        OnPropertyChanged(t_PropertyChangedEventArgs.Description);
                    }
                }
            }
        }

        public bool HasMissingDependency { get { return true; } }

        public bool IsMissingModel { get { return true; } }

        public bool IsTestModel { get { return false; } }

        public ProcessPropertyCollection ProcessProperties { [SuppressMessage("Microsoft.Performance", "CA1818:DoNotConcatenateStringsInsideLoops", Justification = "Generated Code")] get { return ((IPropertiesProviderModelDefinition)entityDefinition).ProcessProperties; } }

        public EntityDefinitionPropertyCollection Properties { [SuppressMessage("Microsoft.Performance", "CA1818:DoNotConcatenateStringsInsideLoops", Justification = "Generated Code")] get { return ((IPropertiesProviderModelDefinition)entityDefinition).Properties; } }

        public NamespaceInfo PropertyNamespace
        {
            get
            {
                var propertyNamespaceName = Name;
                if (Namespace.NamespaceExtension.IsNotEmpty())
                    propertyNamespaceName = Namespace.NamespaceExtension + "." + Name;

                return new NamespaceInfo(propertyNamespaceName, LibraryDefinition, ModelType);
            }
        }

        string groupName;

        public string GroupName
        {
            get
            {

                return groupName;
            }
            set
            {
                if (!string.Equals(groupName , value, StringComparison.Ordinal))
                {
                    {
                        groupName = value;
                        OnPropertyChanged(t_PropertyChangedEventArgs.GroupName);
                    }
                }
            }
        }

        public bool IsPreview
        {
            get { return false; }
        }

        public ViewElementResourceReferenceCollection ResourceReferences { get { return null; } }

        ViewDiagramModel viewDiagramModel;

        public ViewDiagramModel ViewDiagramModel
        {
            get
            {

                return viewDiagramModel ?? (viewDiagramModel = new ViewDiagramModel(this, "ElementPack"));
            }
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Generated Code")]
            set
            {
                if (!Equals(viewDiagramModel , value))
                {
                    {
                        Guard.State(IsImmutable, "Cannot modify immutable object");
                        viewDiagramModel = value;
                        OnPropertyChanged(t_PropertyChangedEventArgs.ViewDiagramModel);
                    }
                }
            }
        }

        ViewElementPackDefinitionProperties viewElementPackDefinitionProperties;

        public ViewElementPackDefinitionProperties ViewElementPackDefinitionProperties
        {
            get
            {

                return viewElementPackDefinitionProperties;
            }
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Generated Code")]
            set
            {
                if (!Equals(viewElementPackDefinitionProperties , value))
                {
                    {
                        viewElementPackDefinitionProperties = value;
                        OnPropertyChanged(t_PropertyChangedEventArgs.ViewElementPackDefinitionProperties);
                    }
                }
            }
        }

        public MissingViewElementPackDefinition(Identifier elementPackId, LibraryDco libraryDco, int missingModelIndex)
            : base(elementPackId, ModelType.ViewElementPack, missingModelIndex)
        {
            this.entityDefinition = new EntityDefinition(elementPackId, libraryDco);
            this.libraryDco = libraryDco;
        }

        public object Clone()
        {
            try
            {
                var result = new MissingViewElementPackDefinition(Id, libraryDco, MissingModelIndex);
                result.IsClone = true;

                return result;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating clone of missing element pack [{0}]", this);
                throw;
            }
        }

        public void UpdateLibrary(ILibraryDefinition targetLibraryDefinition)
        {
            // nothing to be done here
        }

        public TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                return new MissingViewElementPackTypeDefinitionAdapter(Id, operatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        public void UpdateFrom(IModelDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
        }

        public TypeDefinitionInstance CreateInstance()
        {
            try
            {
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating instance for [{0}]", this);
                throw;
            }
        }

        public IViewElementContainerDefinition CreatePreviewWrapper(IOperatingContext operatingContext)
        {
            try
            {
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating preview wrapper for [{0}]", this);
                throw;
            }
        }

        public void RemoveDependency(IModelDefinition dependency)
        {
            // nothing to do, can't change missing dependency
        }

        public IEnumerable<ViewDiagramNode> RetrieveAllDiagramNodes()
        {
            try
            {
                yield break;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        public IEnumerable<IModelDefinition> RetrieveDependencies()
        {
            try
            {
                yield break;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        public IEnumerable<ViewElementDiagramNodeFieldPropertyMap> RetrieveFieldProperties()
        {
            try
            {
                yield break;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        public IEnumerable<IViewElementFieldValueProvider> RetrieveFieldValueProviders(bool includeElementPackContents)
        {
            try
            {
                yield break;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        public HashSet<IViewElementDefinition> RetrieveViewElementDependencies()
        {
            try
            {
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        public HashSet<IViewElementPackDefinition> RetrieveViewElementPackDependencies()
        {
            try
            {
                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating type definition adapter for [{0}]", this);
                throw;
            }
        }

        public IExtendedViewElementPackDefinition CreateExtension(Identifier identifier, LibraryDco libraryDco, NamespaceInfo namespaceInfo)
        {
            try
            {
                return CreateExtension(Name, identifier, libraryDco, namespaceInfo);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating an extension for [{0}]", this);
                throw;
            }
        }

        public IExtendedViewElementPackDefinition CreateExtension(string extensionName, Identifier identifier, LibraryDco libraryDco, NamespaceInfo namespaceInfo)
        {
            try
            {
                var libEntityDefinition = new EntityDefinition(identifier, libraryDco);
                var entityExtension = new ExtendedViewEntityDefinition(identifier, libEntityDefinition, libraryDco);
                entityExtension.Namespace = namespaceInfo;

                return new ExtendedViewElementPackDefinition(extensionName, identifier, this, entityExtension, libraryDco, namespaceInfo);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating an extension for [{0}]", this);
                throw;
            }
        }

        public override string ToString()
        {
            return string.Format("ModelType: {0}, Name: {1}, Namespace: {2}", ModelType, Name ,Namespace);
        }

        [GeneratedCode("PropertyChanged.Fody", "3.2.8.0")]
        [DebuggerNonUserCode]
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
