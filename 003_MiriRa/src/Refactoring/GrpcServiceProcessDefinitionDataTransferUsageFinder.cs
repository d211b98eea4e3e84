/*
 * Finds where a searched data transfer definition is the data type of a gRPC service process's
 * parameters. findInParameters scans inputs before outputs and appends to one shared list. Each
 * hit becomes a DataTransferUsage whose location names both the process definition and the
 * parameter.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.DataTransfer;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using MiriRa.WebService.Interface;

namespace MiriRa.Refactoring
{
    public class GrpcServiceProcessDefinitionDataTransferUsageFinder : ModelDefinitionUsageFinder<IGrpcServiceProcessDefinition>
    {
        private readonly DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion;

        public GrpcServiceProcessDefinitionDataTransferUsageFinder(DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion)
        {
            this.dataTransferUsageSearchCriterion = dataTransferUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages([NotNull] IGrpcServiceProcessDefinition modelDefinition)
        {
            try
            {
                // The null check sits inside the try, so a null argument is logged as well before
                // it propagates.
                Guard.NullArgument(modelDefinition, "modelDefinition");

                var foundUsages = new List<IFoundUsage>();

                findInParameters(modelDefinition, modelDefinition.InputParameters, foundUsages);
                findInParameters(modelDefinition, modelDefinition.OutputParameters, foundUsages);

                return foundUsages;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding dataTransfer usages of [{0}] in [{1}]", this.dataTransferUsageSearchCriterion.DataTransferToFind, modelDefinition);
                throw;
            }
        }

        /// <summary>
        /// modelDefinition is used only to build the location; matching looks only at each
        /// parameter's DataType.
        /// </summary>
        private void findInParameters(IGrpcServiceProcessDefinition modelDefinition, IEnumerable<GrpcServiceProcessParameter> parameters, IList<IFoundUsage> foundUsages)
        {
            if (parameters.IsNotEmpty())
            {
                foreach (var parameter in parameters)
                {
                    UsageType usageType;
                    IDataTransferDefinition dataTransferDefinition;
                    // On a match the criterion supplies the usage type and the data transfer
                    // definition it found, and those are what the usage records.
                    if (dataTransferUsageSearchCriterion.IsMatch(parameter.DataType, out usageType, out dataTransferDefinition))
                    {
                        foundUsages.Add(new DataTransferUsage(dataTransferDefinition, new GrpcProcessParameterUsageLocation(modelDefinition, parameter), usageType));
                    }
                }
            }
        }
    }
}
