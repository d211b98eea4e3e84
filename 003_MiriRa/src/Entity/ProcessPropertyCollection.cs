/*
 * Holds the process properties of one owner entity and rebuilds them lazily. Each read asks the
 * process definition service for the owner's last update timestamp and regenerates the list
 * through the property helper only when that timestamp is newer than the last rebuild. The indexer
 * and both enumerators go through this check, so any read may replace the list. The immutability
 * flag is pushed onto the current items and onto every list rebuilt later.
 */
using MiriRa.Process;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Entity
{
    public class ProcessPropertyCollection : IEnumerable<ProcessEntityDefinitionProperty>
    {
        private readonly IEntityDefinition mOwnerEntityDefinition;
        private bool mIsImmutable;
        private long mLastProcessPropertyRefresh;
        private IList<ProcessEntityDefinitionProperty> mProcessPropertyList;

        public bool IsImmutable
        {
            get { return mIsImmutable; }
            set
            {
                mIsImmutable = value;
                // Reading ProcessProperties here can rebuild the list. A rebuild later on creates
                // new items, which the rebuild marks immutable when this flag is set.
                foreach (var processProperty in ProcessProperties)
                {
                    processProperty.IsImmutable = mIsImmutable;
                }
            }
        }

        private IEnumerable<ProcessEntityDefinitionProperty> ProcessProperties
        {
            get
            {
                var lastUpdateTimestamp = ProcessDefinitionService.Current.RetrieveLastProcessUpdateTimestamp(mOwnerEntityDefinition);
                // Example: after a reset the stored timestamp is 0; a service value of 5 triggers
                // a rebuild and stores 5, and later reads stay cached until the service reports
                // more than 5.
                if (mLastProcessPropertyRefresh < lastUpdateTimestamp)
                {
                    mProcessPropertyList = EntityDefinitionPropertyHelper.PrepareProcessProperties(mOwnerEntityDefinition).ToList();
                    if (mIsImmutable)
                    {
                        foreach (var processProperty in mProcessPropertyList)
                        {
                            processProperty.IsImmutable = true;
                        }
                    }
                    mLastProcessPropertyRefresh = lastUpdateTimestamp;
                }
                return mProcessPropertyList;
            }
        }

        public ProcessPropertyCollection(IEntityDefinition ownerEntityDefinition)
        {
            mOwnerEntityDefinition = ownerEntityDefinition;
            ResetProcessProperties();
        }

        public ProcessEntityDefinitionProperty this[string propertyName]
        {
            // Names are compared with ordinal ==, and null is returned when no property matches.
            get { return ProcessProperties.FirstOrDefault(definitionProperty => definitionProperty.Name == propertyName); }
        }

        public IEnumerator<ProcessEntityDefinitionProperty> GetEnumerator()
        {
            return ProcessProperties.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ProcessProperties.GetEnumerator();
        }

        internal void ResetProcessProperties()
        {
            // An empty list with timestamp 0 makes the next read rebuild whenever the service
            // reports a positive timestamp.
            mProcessPropertyList = new List<ProcessEntityDefinitionProperty>();
            mLastProcessPropertyRefresh = 0;
        }
    }
}
