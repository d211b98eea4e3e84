/*
 * Represents one named resource of an external reference, identified by a StringIdentifier built
 * from its name, with an optional external file path and text content. Content is compared
 * ordinally, and a property change is raised only when the text differs. Creating a resource with
 * a file path, or calling UpdateReferenceResource, sets RequiresSave.
 * PerformModelSpecificUpdateFrom copies the path and content from another resource. Clone creates
 * a mutable copy flagged IsClone that carries only name, library and owner.
 */
using System;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.ExternalService
{
    public partial class ExternalReferenceResource : ModelDefinitionResource<IExternalReferenceResource>, IExternalReferenceResource
    {
        private string _externalFilePath;
        private string _content;

        /// <summary>
        /// A resource of an external reference; resources are found by name, which is also their id.
        /// </summary>
        public ExternalReferenceResource(string name, LibraryDco libraryDco)
            : this(name, libraryDco, null)
        {
        }

        /// <summary>
        /// The name also becomes the identifier, so two resources with the same name in one library
        /// share an id; a null owner is passed on to the base class as is.
        /// </summary>
        public ExternalReferenceResource(string name, LibraryDco libraryDco, IModelDefinition owner)
            : base(libraryDco, new StringIdentifier(name), name, owner)
        {
        }

        public override string Content
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _content; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            protected set {
                // The comparison is ordinal, so a change in letter case alone, such as "abc" to
                // "ABC", counts as new content and raises a change.
                if (string.Equals(_content, value, StringComparison.Ordinal))
                {
                    return;
                }

                _content = value;
                OnPropertyChanged();
            }
        }

        public override ModelResourceType ModelResourceType
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return ModelResourceType.ExternalReferenceResourceDefinition;
            }
        }


        public string ExternalFilePath
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _externalFilePath; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExternalReferenceResource(string name, string externalFilePath, LibraryDco libraryDco, IModelDefinition owner)
            : this(name, libraryDco, owner)
        {
            _externalFilePath = externalFilePath;
            // A resource built from a file path is marked for saving at once, unlike those made by
            // the two constructors without a path.
            RequiresSave = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateReferenceResource(string externalFilePath)
        {
            // Only the path changes here, with no property change raised; RequiresSave marks the
            // resource for saving.
            _externalFilePath = externalFilePath;
            RequiresSave = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"[ExternalReferenceResource] Name: {Name}";
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override object Clone()
        {
            try
            {
                // Only name, library and owner carry over, so the clone starts with a null file
                // path and null content; it is mutable even when this instance is immutable.
                return new ExternalReferenceResource(Name, LibraryDefinition.LibraryDco, Owner)
                {
                    IsImmutable = false,
                    IsClone = true
                };
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating clone of external reference resource [{0}]", this);
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void PerformModelSpecificUpdateFrom(IExternalReferenceResource sourceModelDefinitionResource, IOperatingContext operatingContext)
        {
            // The path is assigned directly while Content goes through its setter, so only a
            // content change raises a property change notification.
            _externalFilePath = sourceModelDefinitionResource.ExternalFilePath;
            Content = sourceModelDefinitionResource.Content;
        }
    }
}
