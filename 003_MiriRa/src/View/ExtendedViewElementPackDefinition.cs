/*
 * Exposes a view element pack that extends another pack, found by id, and takes its diagram model,
 * name, missing-model state and default tags from it. MergedFrom fetches that source from
 * ViewElementPackDefinitionService.Current and re-fetches it whenever the service's
 * LastUpdateTimestamp passes the value recorded at the last fetch. Changing MergedFromId, either
 * in a constructor or through UpdateMergeSource, drops the cached tags. It drops the cached source
 * only when that source's id differs from the new one, and then raises change notifications for
 * every property derived from the source. LastKnownName is kept apart from Name and is copied
 * across in model-specific updates.
 */
using System;
using System.Runtime.CompilerServices;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    public class ExtendedViewElementPackDefinition : ViewElementPackDefinition, IExtendedViewElementPackDefinition
    {
        /// <summary>
        /// Holds the service timestamp of the last fetch. It starts at zero, so the first read of
        /// MergedFrom fetches from the service whenever its LastUpdateTimestamp is above zero, even
        /// if _mergedFrom was already assigned.
        /// </summary>
        private long _lastRetrievedMergedFromRevision;
        // backing field for MergedFrom property
        private IViewElementPackDefinition _mergedFrom;
        // backing field for Tags property
        private TagCollection _tags;
        // backing field for LastKnownName property
        private string _lastKnownName;
        // backing field for MergedFromId property
        private Identifier _mergedFromId;

        public override bool HasMissingDependency => IsMissingModel || MergedFrom != null && MergedFrom.IsMissingModel;

        public override ViewDiagramModel ViewDiagramModel => MergedFrom.ViewDiagramModel;

        public override string Name => MergedFrom.Name;

        public override TagCollection Tags
        {
            get
            {
                // On the first read after construction or after a change of MergedFromId, the
                // source pack's tags are taken and cached. A value set locally replaces them until
                // MergedFromId changes again.
                if (_tags == null)
                {
                    _tags = MergedFrom.Tags;
                }
                return _tags;
            }
            set
            {
                if (Equals(_tags, value))
                {
                    return;
                }

                Guard.State(IsImmutable, () => "Cannot modify an immutable object: " + this);

                // A null or empty collection leaves the current tags in place and raises no
                // notification. Only a non-empty collection replaces them.
                if (value != null && value.Count > 0)
                {
                    _tags = value;
                    OnPropertyChanged(p => p.Tags);
                }
            }
        }

        public override bool IsMissingModel => MergedFrom.IsMissingModel;

        /// <summary>
        /// Holds the name passed to the constructor or copied from an update source, while Name
        /// always reads from the merge source.
        /// </summary>
        public string LastKnownName
        {
            get { return _lastKnownName; }
            set
            {
                if (string.Equals(_lastKnownName, value))
                {
                    return;
                }

                _lastKnownName = value;
                OnPropertyChanged(nameof(LastKnownName));
            }
        }

        public IViewElementPackDefinition MergedFrom
        {
            get
            {
                // The source is re-fetched when nothing is cached or the service has been updated
                // since the last fetch. The result is cloned, so changes to the service's instance
                // do not reach the cached copy.
                if (_mergedFrom == null || ViewElementPackDefinitionService.Current.LastUpdateTimestamp > _lastRetrievedMergedFromRevision)
                {
                    _mergedFrom = ViewElementPackDefinitionService.Current.FindById(MergedFromId).Clone() as IViewElementPackDefinition;
                    _lastRetrievedMergedFromRevision = ViewElementPackDefinitionService.Current.LastUpdateTimestamp;
                }

                return _mergedFrom;
            }
        }

        public Identifier MergedFromId
        {
            get { return _mergedFromId; }
            private set
            {
                if (_mergedFromId == value)
                {
                    return;
                }

                _mergedFromId = value;
                // A cached source whose id already matches the new id is kept. The constructor
                // that takes a missing definition relies on this to keep its clone.
                if (_mergedFrom != null && _mergedFrom.Id != value)
                {
                    _mergedFrom = null;
                }
                // Clearing the cached tags makes the next Tags read take them from the new source.
                _tags = null;
                OnPropertyChanged(nameof(MergedFrom));
                OnPropertyChanged(p => p.HasMissingDependency);
                OnPropertyChanged(p => p.ViewDiagramModel);
                OnPropertyChanged(p => p.Name);
                OnPropertyChanged(p => p.Tags);
                OnPropertyChanged(p => p.IsMissingModel);
                OnPropertyChanged(nameof(MergedFromId));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExtendedViewElementPackDefinition(string name, Identifier identifier, Identifier mergedFromId, IExtendedEntityDefinition innerEntityDefinition, LibraryDco libraryDco, NamespaceInfo namespaceInfo)
            : base(name, identifier, innerEntityDefinition, libraryDco, namespaceInfo)
        {
            LastKnownName = name;
            MergedFromId = mergedFromId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExtendedViewElementPackDefinition(string name, Identifier identifier, MissingViewElementPackDefinition mergedFrom, IExtendedEntityDefinition innerEntityDefinition, LibraryDco libraryDco, NamespaceInfo namespaceInfo)
            : base(name, identifier, innerEntityDefinition, libraryDco, namespaceInfo)
        {
            LastKnownName = name;
            // The clone is assigned before MergedFromId so that the setter finds a matching id and
            // keeps this instance instead of clearing it.
            _mergedFrom = (IViewElementPackDefinition) mergedFrom.Clone();
            MergedFromId = _mergedFrom.Id;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RefreshProperties()
        {
            try
            {
            {
                InnerEntityDefinition.RefreshProperties();
            }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "refreshing properties on element pack [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMergeSource(Identifier mergeSourceId)
        {
            try
            {
            {
                // Going through the MergedFromId setter resets the tags and raises all dependent
                // notifications; assigning the same id does nothing.
                MergedFromId = mergeSourceId;
            }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "updating merge source on element pack [{0}]", this);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PerformModelSpecificUpdateFrom(IViewElementPackDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            base.PerformModelSpecificUpdateFrom(sourceModelDefinition, operatingContext);

            // The source must implement IExtendedViewElementPackDefinition, otherwise the cast
            // throws InvalidCastException after the base update has already run.
            var extendedSourceModelDefinition = (IExtendedViewElementPackDefinition)sourceModelDefinition;
            LastKnownName = extendedSourceModelDefinition.LastKnownName;
        }
    }
}
