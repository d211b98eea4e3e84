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
using MiriRa.WebService;

namespace MiriRa.Refactoring {

  /// <summary>
  /// Refactoring task that renames a parameter.
  /// </summary>
  public class RenameServiceParameterRefactoringTask : RefactoringTask {
    /// <summary>
    /// Passed unchanged into the search criterion to find uses of the parameter, alongside its
    /// name.
    /// </summary>
    private readonly Identifier parameterIdentifier;
    private IServiceProcessDefinition sourceServiceProcess;
    private string parameterName;
    private string newParameterName;

    /// <inheritdoc />
    public override string DisplayName { [MethodImpl(MethodImplOptions.NoInlining)] get { return "Rename parameter"; } }

    /// <inheritdoc />
    public override string Description {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return string.Format("Rename {0} to {1} on {2}", ParameterName, NewParameterName, SourceServiceProcess.DisplayName); }
    }

    /// <summary>Gets the process from start the refactoring should be started.</summary>
    public IServiceProcessDefinition SourceServiceProcess {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get { return sourceServiceProcess; }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set { sourceServiceProcess = value; }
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
    /// Initializes a new instance of the <see cref="RenameServiceParameterRefactoringTask"/> class.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public RenameServiceParameterRefactoringTask(
      [NotNull] IServiceProcessDefinition sourceProcess, [NotNull] string parameterName, [NotNull] string newParameterName,
      [NotNull] Identifier parameterId) {
      // The name and the new name must not be empty, and all four arguments are checked before any
      // state is set.
      Guard.NullArgument(sourceProcess, "sourceProcess");
      Guard.EmptyArgument(parameterName, "parameterName");
      Guard.EmptyArgument(newParameterName, "newParameterName");
      Guard.NullArgument(parameterId, "parameterId");

      SourceServiceProcess = sourceProcess;
      ParameterName = parameterName;
      NewParameterName = newParameterName;
      parameterIdentifier = parameterId;
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override IList<IRefactoringTargetUsage> FindTargets(
      IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
      ModelDefinitionRefactoringSession refactoringSession) {
      // Any failure is logged with the parameter name and the source process, then rethrown with
      // "throw;" so the caller still gets the original exception and stack trace.
      try {
        IList<IFoundUsage> foundUsage =
          UsageFinderService.Current.FindServiceParameterUsages(
            new ServiceParameterUsageSearchCriterion(SourceServiceProcess, ParameterName, parameterIdentifier),
            openModelDefinitions, operatingContext, refactoringSession);
        // Each found usage becomes one target, so the later rename steps see the same usages in
        // the same order as the search returned them.
        return CreateRefactoringTargets(foundUsage, usage => new DefaultRefactoringTargetUsage(usage));
      } catch (Exception ex) {
        ExceptionLogger.LogException(ex, "finding targets for renaming parameter [{0}] on [{1}]", ParameterName, SourceServiceProcess);
        throw;
      }
    }

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void PerformRefactoring(
      IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets,
      ModelDefinitionRefactoringSession refactoringSession) {
      // The source is registered with the session before any usage is visited, so every rename
      // below runs after it is known to the session.
      refactoringSession.AddRefactoringSource(SourceServiceProcess);
      // One visitor instance is shared by every rename in this run, both in the inheritance walk
      // and in the final pass.
      RenameParameterUsageVisitor renameVisitor = new RenameParameterUsageVisitor(NewParameterName, refactoringSession);

      // filter for actionable target usages and for base-process for further filtering
      List<IRefactoringTargetUsage> actionableTargets =
        availableTargets.Where(usage => usage.IsActionable()).ToList();
      // Root targets are processes whose base process is missing or is not itself an actionable
      // target. The method name reads the other way, but true here means "start from this one".
      List<IRefactoringTargetUsage> processesToLook =
        actionableTargets.Where(target => IgnoreProcess(target, actionableTargets)).ToList();

      // Base processes are renamed before the processes derived from them. For example, with A as
      // the base of B and B as the base of C, the order is A, then B, then C.
      IEnumerable<IRefactoringTargetUsage> refactoringTargetUsages = VisitActionableTargetUsages(processesToLook, renameVisitor, actionableTargets);
      // Targets that are not processes never become roots and are not reached through inheritance,
      // so they are renamed here. Except also removes duplicates, so each remaining usage is
      // visited once.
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
      // A target that is not a process is never a starting point and falls through to false.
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
      // Only the direct base is compared. Grandchildren are reached through the recursion, not
      // through this check.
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
      // The result lists each usage in the order it was renamed, including every usage renamed in
      // the recursive calls.
      List<IRefactoringTargetUsage> visited = new List<IRefactoringTargetUsage>();

      foreach (var target in actionableTargets) {
        // The usage is renamed before its derived processes are searched, which keeps the
        // base-first order.
        target.Usage.Accept(renameVisitor);
        visited.Add(target);

        // Derived processes are looked up among all actionable targets, not only among the current
        // level. The "as" cast yields null for a target that is not a process.
        List<IRefactoringTargetUsage> derived =
          allActionableTargets.Where(usage => IsProcessDerivedFrom(usage, target.TargetModelDefinition as IProcessDefinition)).ToList();

        // Recursion ends when no actionable target names this process as its direct base.
        if (derived.Any()) {
          visited.AddRange(VisitActionableTargetUsages(derived, renameVisitor, allActionableTargets));
        }
      }

      return visited;
    }
  }
}
