using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.View;

namespace MiriRa.Refactoring
{
    /// <summary> A data transfer usage finder for the <see cref="IDataTransferDefinition" />. </summary>
    public class DataTransferDefinitionDataTransferUsageFinder : ModelDefinitionUsageFinder<IDataTransferDefinition>
    {
        /// <summary> The data transfer usage search criterion. </summary>
        private readonly DataTransferUsageSearchCriterion m_DataTransferUsageSearchCriterion;

        /// <summary> Initializes a new instance of the <see cref="DataTransferDefinitionDataTransferUsageFinder" /> class. </summary>
        /// <param name="dataTransferUsageSearchCriterion"> The data transfer usage search criterion. </param>
        public DataTransferDefinitionDataTransferUsageFinder(DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion)
        {
            m_DataTransferUsageSearchCriterion = dataTransferUsageSearchCriterion;
        }

        /// <summary> An implementation that searches for usage of a <see cref="IDataTransferDefinition" /> on a diagram. </summary>
        /// <param name="modelDefinition"> The model definition we are finding usage on. </param>
        /// <returns> The found usage list. </returns>
        /// <exception cref="Exception"> Rethrows. </exception>
        public override IList<IFoundUsage> FindUsages(IDataTransferDefinition modelDefinition)
        {
            try
            {
                List<IFoundUsage> foundUsages = new List<IFoundUsage>();

                UsageType parentCheck;
                // parentCheck is set here and read again inside the loop to decide whether
                // ancestor usages are wanted.
                if(m_DataTransferUsageSearchCriterion.IsMatch(modelDefinition, UsageLocationType.DataTransferDefinition, out parentCheck))
                {
                    var usageLocation = new DataTransferDefinitionUsageLocation(modelDefinition);
                    foundUsages.Add(new DataTransferUsage(modelDefinition, usageLocation, parentCheck));
                }

                // The cast assumes every data transfer definition also provides properties; a
                // definition that does not would throw InvalidCastException here.
                foreach(DataTransferEntityDefinitionProperty dataTransferEntityDefinitionProperty in ((IPropertiesProviderModelDefinition)modelDefinition).Properties.DataTransferProperties)
                {
                    UsageType childUsageType;
                    IDataTransferDefinition childDataTransferDefinition;
                    // A property whose data type matches is recorded against the definition the
                    // criterion resolved, which may be a different one from modelDefinition.
                    if(m_DataTransferUsageSearchCriterion.IsMatch(dataTransferEntityDefinitionProperty.DataType, out childUsageType, out childDataTransferDefinition))
                    {
                        var usageLocation = new PropertyUsageLocation(dataTransferEntityDefinitionProperty);
                        foundUsages.Add(new DataTransferUsage(childDataTransferDefinition, usageLocation, childUsageType));
                    }

                    // Only when the definition itself matched as a descendant are its properties
                    // checked for belonging to the searched data transfer through their root
                    // property.
                    if(parentCheck.HasFlag(UsageType.Descendant))
                    {
                        FindUsagesOnAncestors(dataTransferEntityDefinitionProperty, foundUsages);
                    }
                }

                return foundUsages;
            }
            catch(Exception e)
            {
                ExceptionLogger.LogException(e,
                                             "finding dataTransfer usages of [{0}] in [{1}]",
                                             m_DataTransferUsageSearchCriterion.DataTransferToFind,
                                             modelDefinition);
                throw;
            }
        }

        /// <summary> Finds the usages on the parent data transfer chain. </summary>
        /// <param name="dataTransferEntityDefinitionProperty"> The data transfer entity definition property we are
        ///                                                     verifying. </param>
        /// <param name="foundUsages">                          The list of found usages to add to. </param>
        private void FindUsagesOnAncestors(DataTransferEntityDefinitionProperty dataTransferEntityDefinitionProperty, List<IFoundUsage> foundUsages)
        {
            // Walking up to the root property finds the definition that originally declares the
            // property; when that is the searched data transfer, the property counts as a
            // reference to it.
            if(Equals(dataTransferEntityDefinitionProperty.FindRootProperty().Owner, m_DataTransferUsageSearchCriterion.DataTransferToFind))
            {
                var location = new PropertyUsageLocation(dataTransferEntityDefinitionProperty);
                foundUsages.Add(new DataTransferUsage(m_DataTransferUsageSearchCriterion.DataTransferToFind, location,UsageType.Reference));
            }
        }
    }
}
