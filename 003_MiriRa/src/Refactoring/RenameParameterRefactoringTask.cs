using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;

namespace MiriRa.Refactoring {

  /// <summary>
  /// Refactoring task that renames a parameter.
  /// </summary>
  public class RenameParameterRefactoringTask : RefactoringTask {
    /// <summary>
    /// Passed into the search criterion unchanged. The constructor does not check it, so it may be
    /// null.
    /// </summary>
    private readonly Identifier parameterIdentifier;
    private IProcessDefinition sourceProcess;
    private string parameterName;
    private string newParameterName;

    /// <inheritdoc />
    public override string DisplayName { [MethodImpl(MethodImplOptions.NoInlining)] get { return "Rename parameter"; } }

    /// <inheritdoc />
    public override string Description {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return string.Format("Rename {0} to {1} on {2}", ParameterName, NewParameterName, SourceProcess.DisplayName); }
    }

    /// <summary>Gets the process from start the refactoring should be started.</summary>
    public IProcessDefinition SourceProcess {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return sourceProcess; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set { sourceProcess = value; }
    }

    /// <summary>
    /// Gets the name of the parameter to refactor.
    /// </summary>
    public string ParameterName {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return parameterName; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set { parameterName = value; }
    }

    /// <summary>
    /// Gets the new name of the parameter.
    /// </summary>
    public string NewParameterName {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return newParameterName; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set { newParameterName = value; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RenameParameterRefactoringTask"/> class.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public RenameParameterRefactoringTask(
      [NotNull] IProcessDefinition sourceProcess, [NotNull] string parameterName, [NotNull] string newParameterName,
      Identifier parameterId) {
      // The two names must not be empty. Unlike the service variant, parameterId is not guarded
      // here.
      Guard.NullArgument(sourceProcess, "sourceProcess");
      Guard.EmptyArgument(parameterName, "parameterName");
      Guard.EmptyArgument(newParameterName, "newParameterName");

      SourceProcess = sourceProcess;
      ParameterName = parameterName;
      NewParameterName = newParameterName;
      parameterIdentifier = parameterId;
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override IList<IRefactoringTargetUsage> FindTargets(
      IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
      ModelDefinitionRefactoringSession refactoringSession) {
      // Failures are logged with the parameter name and the source process, then rethrown with
      // "throw;" so the original stack trace is kept.
      try {
        IList<IFoundUsage> foundUsage =
          UsageFinderService.Current.FindParameterUsages(
            new ParameterUsageSearchCriterion(SourceProcess, ParameterName, parameterIdentifier),
            openModelDefinitions, operatingContext, refactoringSession);
        // Each found usage is wrapped as one default target, in the order the search returned
        // them.
        return CreateRefactoringTargets(foundUsage, usage => new DefaultRefactoringTargetUsage(usage));
      } catch (Exception ex) {
        ExceptionLogger.LogException(ex, "finding targets for renaming parameter [{0}] on [{1}]", ParameterName, SourceProcess);
        throw;
      }
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void PerformRefactoring(
      IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets,
      ModelDefinitionRefactoringSession refactoringSession) {
      // The source process is registered with the session before any usage is renamed.
      refactoringSession.AddRefactoringSource(SourceProcess);
      // A single visitor performs every rename in this run, both in the inheritance walk and in
      // the final pass.
      RenameParameterUsageVisitor renameVisitor = new RenameParameterUsageVisitor(NewParameterName, refactoringSession);

      // filter for actionable target usages and for base-process for further filtering
      List<IRefactoringTargetUsage> actionableTargets =
        availableTargets.Where(usage => usage.IsActionable()).ToList();
      // True from IgnoreProcess marks a root, which is a process with no base or with a base that
      // is not among the actionable targets.
      List<IRefactoringTargetUsage> processesToLook =
        actionableTargets.Where(target => IgnoreProcess(target, actionableTargets)).ToList();

      // The walk renames base processes first. For example, with A as the base of B and B as the
      // base of C, the order is A, then B, then C.
      IEnumerable<IRefactoringTargetUsage> refactoringTargetUsages = VisitActionableTargetUsages(processesToLook, renameVisitor, actionableTargets);
      // Usages that are not processes, and anything the walk did not reach, are renamed once here.
      // Except removes duplicates and skips every usage already visited.
      foreach (IRefactoringTargetUsage foundUsage in actionableTargets.Except(refactoringTargetUsages)) {
        foundUsage.Usage.Accept(renameVisitor);
      }
    }

    /// <summary>
    /// Checks, if the process referenced by the target usage is a starting point, because it has no base process among the actionable targets.
    /// </summary>
    /// <param name="target">The target usage that references the process to check.</param>
    /// <param name="actionableTargets">The list of actionable targets.</param>
    /// <returns><c>True</c> if the referenced process is a starting point; otherwise <c>false</c>.</returns>
    private bool IgnoreProcess(IRefactoringTargetUsage target, List<IRefactoringTargetUsage> actionableTargets) {
      // A target that is not a process returns false, so it is only handled by the final pass.
      if ((target.TargetModelDefinition as IProcessDefinition) is IProcessDefinition process) {
        if ((process.BaseProcessDefinition == null) ||
            actionableTargets.All(processDef => !processDef.TargetModelDefinition.Equals(process.BaseProcessDefinition))) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Checks, if the process referenced by the target usage is derived from the specified process.
    /// </summary>
    /// <param name="usage">The target usage referencing a process to check.</param>
    /// <param name="process">The process to check.</param>
    /// <returns><c>True</c> if the usage references a process that is derived from the <see paramref="process" />; otherwise <c>false</c>.</returns>
    private bool IsProcessDerivedFrom(IRefactoringTargetUsage usage, IProcessDefinition process) {
      // Only the direct base is compared. Deeper descendants are reached through the recursion.
      if ((usage.TargetModelDefinition as IProcessDefinition) is IProcessDefinition derivedProcess) {
        if ((derivedProcess.BaseProcessDefinition != null) && derivedProcess.BaseProcessDefinition.Equals(process)) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Visits the process usage of the actionable target usages recursive starting with the specified targets.
    /// </summary>
    /// <param name="actionableTargets">The list of actionable targets.</param>
    /// <param name="renameVisitor">The rename visitor to visit the usage with.</param>
    /// <param name="allActionableTargets">All actionable targets.</param>
    /// <returns>A enumerable list of all found targets in the order of visiting.</returns>
    private IEnumerable<IRefactoringTargetUsage> VisitActionableTargetUsages(
      IEnumerable<IRefactoringTargetUsage> actionableTargets, RenameParameterUsageVisitor renameVisitor,
      List<IRefactoringTargetUsage> allActionableTargets) {
      // The result collects every usage renamed in this call and in the nested calls, in the order
      // they were visited.
      List<IRefactoringTargetUsage> visited = new List<IRefactoringTargetUsage>();

      foreach (var target in actionableTargets) {
        // The usage is renamed before its derived processes are searched, which keeps the
        // base-first order.
        target.Usage.Accept(renameVisitor);
        visited.Add(target);

        // Derived processes are searched among all actionable targets. The cast is null when the
        // target is not a process.
        List<IRefactoringTargetUsage> derived =
          allActionableTargets.Where(usage => IsProcessDerivedFrom(usage, target.TargetModelDefinition as IProcessDefinition)).ToList();

        // The recursion stops once no actionable target has this process as its direct base.
        if (derived.Any()) {
          visited.AddRange(VisitActionableTargetUsages(derived, renameVisitor, allActionableTargets));
        }
      }

      return visited;
    }
  }
}
