/*
 * Finds where a searched data transfer definition is the data type of an external process's
 * parameters. FindUsages checks the input parameters and then the output parameters through
 * findInParameters. That method appends one DataTransferUsage per matching parameter to a shared
 * list, so input hits come before output hits in the result.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.DataTransfer;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.WebService;
using MiriRa.WebService.Interface;

namespace MiriRa.Refactoring
{
    public class ExternalProcessDefinitionDataTransferUsageFinder : ModelDefinitionUsageFinder<IExternalProcessDefinition>
    {
        private readonly DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion;

        public ExternalProcessDefinitionDataTransferUsageFinder(DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion)
        {
            this.dataTransferUsageSearchCriterion = dataTransferUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages([NotNull] IExternalProcessDefinition modelDefinition)
        {
            try
            {
                // The null check sits inside the try, so a null argument is logged as well before
                // it propagates.
                Guard.NullArgument(modelDefinition, "modelDefinition");

                var foundUsages = new List<IFoundUsage>();

                // search inputs and outputs
                findInParameters(modelDefinition.InputParameters, foundUsages);
                findInParameters(modelDefinition.OutputParameters, foundUsages);

                return foundUsages;
            }
            catch (Exception e)
            {
                // Logs the searched definition and the process, then rethrows with the original
                // stack trace.
                ExceptionLogger.LogException(e, "finding dataTransfer usages of [{0}] in [{1}]", this.dataTransferUsageSearchCriterion.DataTransferToFind, modelDefinition);
                throw;
            }
        }

        private void findInParameters(ExternalProcessParameterCollection parameters, IList<IFoundUsage> foundUsages)
        {
            if (parameters.IsNotEmpty())
            {
                foreach (var parameter in parameters)
                {
                    UsageType usageType;
                    IDataTransferDefinition dataTransferDefinition;
                    // The criterion reports the usage type and the data transfer definition it
                    // matched. Both go into the usage, and the parameter alone serves as its
                    // location.
                    if (dataTransferUsageSearchCriterion.IsMatch(parameter.DataType, out usageType, out dataTransferDefinition))
                    {
                        foundUsages.Add(new DataTransferUsage(dataTransferDefinition, new ExternalProcessParameterUsageLocation(parameter), usageType));
                    }
                }
            }
        }
    }
}
