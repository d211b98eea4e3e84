/*
 * Declares validation of a project definition against its model dependencies, yielding a sequence
 * of composition validation results.
 */
using System.Collections.Generic;
using MiriRa.Common;
using MiriRa.Project;

namespace MiriRa.Analysis
{
  public interface IProjectCompositionValidationService
  {
    IEnumerable<CompositionValidationResult> ValidateProject(IProjectDefinition projectDefinition, IEnumerable<IModelDefinition> dependencies);
  }
}
