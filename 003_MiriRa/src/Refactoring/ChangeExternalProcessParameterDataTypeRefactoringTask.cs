/*
 * Describes a refactoring that changes the data type of one parameter on an external process
 * definition, and finds where the open models use that parameter. The constructor stores the
 * process, parameter name, old and new types and the parameter identifier. FindTargets later hands
 * the process, name and identifier to the usage finder service and wraps each found usage as a
 * refactoring target. The Description text renders both types through GetTypeName.
 */
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.ExternalService;
using MiriRa.TypeDefinition;
using System.Collections.Generic;

namespace MiriRa.Refactoring
{
	public class ChangeExternalProcessParameterDataTypeRefactoringTask : RefactoringTask
	{
		/// <summary>
		/// Identifier of the parameter; it is read only when building the usage search criterion,
		/// alongside the process and parameter name.
		/// </summary>
		private readonly Identifier mParameterId;

		public override string DisplayName { get => "Change external process parameter type"; }

		public override string Description
		{
			get => string.Format("Change type of {0} from {1} to {2} on {3}", ParameterName, GetTypeName(OldParameterDataType), GetTypeName(NewParameterDataType), this.SourceExternalProcess.DisplayName);
		}

		public IExternalProcessDefinition SourceExternalProcess { get; private set; }
		public string ParameterName { get; private set; }
		public ITypeDefinition OldParameterDataType { get; private set; }
		public ITypeDefinition NewParameterDataType { get; private set; }

		public ChangeExternalProcessParameterDataTypeRefactoringTask([NotNull] IExternalProcessDefinition sourceExternalProcess, [NotNull] string parameterName, [NotNull] ITypeDefinition oldParameterDataType, [NotNull]ITypeDefinition newParameterDataType, [NotNull]Identifier parameterId)
		{
			// Checks every argument before any property is assigned; the name goes through
			// EmptyArgument while the other four go through NullArgument.
			Guard.NullArgument(sourceExternalProcess, nameof(sourceExternalProcess));
			Guard.EmptyArgument(parameterName, nameof(parameterName));
			Guard.NullArgument(oldParameterDataType, nameof(oldParameterDataType));
			Guard.NullArgument(newParameterDataType, nameof(newParameterDataType));
			Guard.NullArgument(parameterId, nameof(parameterId));
			this.SourceExternalProcess = sourceExternalProcess;
			this.ParameterName = parameterName;
			this.OldParameterDataType = oldParameterDataType;
			this.NewParameterDataType = newParameterDataType;
			this.mParameterId = parameterId;
		}

		public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
		{
			try
			{
				// The search is scoped by process, parameter name and identifier together, across
				// the open model definitions and the current refactoring session.
				var foundUsages = UsageFinderService.Current.FindExternalProcessParameterUsages(new ExternalProcessParameterUsageSearchCriterion(this.SourceExternalProcess, this.ParameterName, this.mParameterId), openModelDefinitions, operatingContext, refactoringSession);
				// Each found usage becomes one RefactoringTargetUsage, paired with a callback that
				// returns false for every usage it is given.
				return this.CreateRefactoringTargets(foundUsages, (foundUsage) => new RefactoringTargetUsage(foundUsage, (IFoundUsage usage) =>
				{
				return false;
				}));
			}
			catch (System.Exception exc)
			{
				// The parameter name and process are logged for context, and the bare throw
				// rethrows the original exception with its stack trace intact.
				Renravel.Common.ExceptionLogger.LogException(exc, "finding targets for changing type of parameter [{0}] on [{1}]", this.ParameterName, this.SourceExternalProcess);
				throw;
			}
		}


		protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
		{
		}

		/// <summary>
		/// Non-list types yield their own Name; a list type yields its item type's Name followed by
		/// " list". For example, a list whose items are Order gives "Order list".
		/// </summary>
		private string GetTypeName(ITypeDefinition typeDefinition)
		{
			ListTypeDefinition listTypeDefinition = typeDefinition as ListTypeDefinition;
			if (listTypeDefinition == null)
			{
				return typeDefinition.Name;
			}
			return string.Format("{0} list", listTypeDefinition.ListItemTypeDefinition.Name);
		}
	}
}
