/*
 * Declares one operation that evaluates all element pack dependencies within a given operating
 * context.
 */
using MiriRa.BoundedContext;

namespace MiriRa.Analysis
{
  public interface IElementPackDependencyEvaluationService
  {
    #region Methods

    ElementPackDependencyAnalysisResult EvaluateAllElementPackDependencies(IOperatingContext operatingContext);

    #endregion
  }
}
