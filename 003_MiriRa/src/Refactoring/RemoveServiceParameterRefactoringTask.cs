/*
 * Prepares removal of a named parameter from a service process. The constructor records the
 * process, the parameter's name and its identifier. FindTargets passes all three to the usage
 * finder as one search criterion and wraps every found usage in a refactoring target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
	public class RemoveServiceParameterRefactoringTask : RefactoringTask
	{
		/// <summary>
		/// This identifier is used only to build the search criterion in FindTargets and, unlike
		/// ParameterName, is not exposed as a property.
		/// </summary>
		private readonly Identifier _parameterId;
		
		public override string DisplayName => "Remove service parameter";

		public override string Description => $"Remove {ParameterName} from {SourceServiceProcess.DisplayName}";

		public IServiceProcessDefinition SourceServiceProcess { get; private set; }

		public string ParameterName { get; private set; }

		public RemoveServiceParameterRefactoringTask([NotNull] IServiceProcessDefinition sourceServiceProcess, [NotNull] string parameterName, [NotNull] Identifier parameterId)
		{
			Guard.NullArgument(sourceServiceProcess, nameof(sourceServiceProcess));
			Guard.EmptyArgument(parameterName, nameof(parameterName));
			Guard.NullArgument(parameterId, nameof(parameterId));

			SourceServiceProcess = sourceServiceProcess;
			ParameterName = parameterName;
			_parameterId = parameterId;
		}

		public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
		{
			try
			{
				var refactoringTargetUsages = UsageFinderService.Current.FindServiceParameterUsages(new ServiceParameterUsageSearchCriterion(SourceServiceProcess, ParameterName, _parameterId),
					openModelDefinitions, operatingContext, refactoringSession);

				return CreateRefactoringTargets(refactoringTargetUsages, foundUsage =>
				{
					// This predicate returns false for every usage, whatever its location type.
					// The two sibling tasks, by contrast, accept specific location types.
					return new RefactoringTargetUsage(foundUsage, usage =>
					{
						return false;
					});
				});
			}
			catch (Exception ex)
			{
				// The logged text names the parameter and the process, and the original exception
				// is then rethrown with its stack trace.
				ExceptionLogger.LogException(ex, "finding targets for renaming parameter [{0}] on [{1}]", ParameterName, SourceServiceProcess);
				
				throw;
			}
		}

		protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
			List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
		{
		}
	}
}
