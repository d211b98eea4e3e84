/*
 * Builds a pack dependency analysis for one operating context by fetching the view-to-pack and
 * pack-to-pack dependency maps from their singleton services and wrapping both in a result;
 * failures are logged and rethrown.
 */
using System;
using Renravel.Common.Attribute;
using Renravel.Common.ServiceLocation;
using MiriRa.BoundedContext;
using MiriRa.View;

namespace MiriRa.Analysis
{
    [Singleton]
    public class ElementPackDependencyEvaluationService : IElementPackDependencyEvaluationService
    {
        public static IElementPackDependencyEvaluationService Current => ServiceFactory.Current.GetSingleton<IElementPackDependencyEvaluationService>();

        public ElementPackDependencyAnalysisResult EvaluateAllElementPackDependencies(IOperatingContext operatingContext)
        {
            try
            {
                var viewDependencyMap = ViewDefinitionService.Current.FindViewElementPackDependencies(operatingContext);
                var elementPackDependencyMap = ViewElementPackDefinitionService.Current.FindViewElementPackDependencies(operatingContext);
                // The result's constructor takes the pack map first and the view map second.
                return new ElementPackDependencyAnalysisResult(elementPackDependencyMap, viewDependencyMap);
            }
            catch (Exception e)
            {
                Renravel.Common.ExceptionLogger.LogException(e, "evaluating element pack dependencies");
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
        }
    }
}
