/*
 * Finds where a searched data transfer definition is the data type of a REST service process's
 * input or output parameters. FindUsages runs findInParameters on inputs and then on outputs over
 * one shared list, so input hits come first. Each hit becomes a DataTransferUsage located by the
 * parameter alone.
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
    public class RestServiceProcessDefinitionDataTransferUsageFinder : ModelDefinitionUsageFinder<IRestServiceProcessDefinition>
    {
        private readonly DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion;

        public RestServiceProcessDefinitionDataTransferUsageFinder(DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion)
        {
            this.dataTransferUsageSearchCriterion = dataTransferUsageSearchCriterion;
        }

        public override IList<IFoundUsage> FindUsages([NotNull] IRestServiceProcessDefinition modelDefinition)
        {
            try
            {
                // The null check sits inside the try, so a null argument is logged as well before
                // it propagates.
                Guard.NullArgument(modelDefinition, "modelDefinition");

                var foundUsages = new List<IFoundUsage>();

                findInParameters(modelDefinition.InputParameters, foundUsages);
                findInParameters(modelDefinition.OutputParameters, foundUsages);

                return foundUsages;
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding dataTransfer usages of [{0}] in [{1}]", this.dataTransferUsageSearchCriterion.DataTransferToFind, modelDefinition);
                // Logs the searched definition and the process, then rethrows with the original
                // stack trace.
                throw;
            }
        }

        private void findInParameters(RestServiceProcessParameterCollection parameters, IList<IFoundUsage> foundUsages)
        {
            if (parameters.IsNotEmpty())
            {
                foreach (var parameter in parameters)
                {
                    UsageType usageType;
                    IDataTransferDefinition dataTransferDefinition;
                    // The usage records the definition and the usage type that the criterion
                    // reports for this parameter's data type.
                    if (dataTransferUsageSearchCriterion.IsMatch(parameter.DataType, out usageType, out dataTransferDefinition))
                    {
                        foundUsages.Add(new DataTransferUsage(dataTransferDefinition, new RestProcessParameterUsageLocation(parameter), usageType));
                    }
                }
            }
        }
    }
}
