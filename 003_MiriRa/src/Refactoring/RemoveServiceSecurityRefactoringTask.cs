/*
 * Removes one named security scheme from a REST service reference by taking the matching security
 * parameter out of each REST service process that uses it. FindTargets looks up usages by the
 * reference and the security name, and every found usage becomes a target. Because the predicate
 * always returns true, every target is actionable. PerformRefactoring edits each target process in
 * memory and then schedules it for update on the session.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.View;
using MiriRa.WebService;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Properties;

namespace MiriRa.Refactoring
{
	public class RemoveServiceSecurityRefactoringTask : RefactoringTask
	{
		private readonly Identifier securityId;

		public override string DisplayName
		{
			get { return "Remove service security"; }
		}

		public override string Description
		{
			get { return $"Remove {SecurityName} from {SourceServiceReference.DisplayName}"; }
		}

		/// <summary>
		/// The source service reference.
		/// </summary>
		public IRestServiceReferenceDefinition SourceServiceReference { get; private set; }

		public string SecurityName { get; set; }

		public RemoveServiceSecurityRefactoringTask([NotNull] IRestServiceReferenceDefinition sourceServiceReference, [NotNull] string securityName, [NotNull] Identifier securityId)
		{
			// Each argument goes through a Guard check before any state is assigned; securityName
			// is checked for being empty rather than null.
			Guard.NullArgument(sourceServiceReference, nameof(sourceServiceReference));
			Guard.EmptyArgument(securityName, nameof(securityName));
			Guard.NullArgument(securityId, nameof(securityId));
			this.securityId = securityId;
			SourceServiceReference = sourceServiceReference;
			SecurityName = securityName;
		}

		public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
		{
			try
			{
				IList<IFoundUsage> foundUsages = UsageFinderService.Current.FindServiceSecurityUsages(new ServiceSecurityUsageSearchCriterion(SourceServiceReference, SecurityName),
					openModelDefinitions, operatingContext, refactoringSession);

				return CreateRefactoringTargets(foundUsages, CreateRefactoringTarget);
			}
			catch (System.Exception exception)
			{
				ExceptionLogger.LogException(exception, "finding refactoring targets for removing the service reference: [{0}] security: [{1}]", SourceServiceReference.Name,
					SecurityName);
				throw;
			}
		}

		/// <summary>
		/// Always true, so this task treats no found usage as non-actionable.
		/// </summary>
		private bool IsActionableRefactoringPredicate(IFoundUsage o)
		{
			return true;
		}

		protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
		{
			//actionable refactorings - the actual security details as used by REST processes
			foreach (var targetUsage in availableTargets.Where(targetUsage => targetUsage.IsActionable()).ToList())
			{
				// Each usage is cast to ServiceSecurityUsage and each target model to
				// IRestServiceProcessDefinition. A usage or target of any other kind throws
				// InvalidCastException here, and the loop works on a list snapshot taken before
				// these edits.
				var securityUsage = (ServiceSecurityUsage) targetUsage.Usage;
				var matchingSecurityDefinition = securityUsage.RestSecurityDefinition;
				var serviceProcessDefinition = (IRestServiceProcessDefinition) targetUsage.TargetModelDefinition;
				// The parameter is matched by reference equality on its RestSecurityDefinition,
				// and only the first match is removed. If a process holds two parameters for the
				// same definition, the second one remains.
				var matchingSecurityParameter = serviceProcessDefinition.RestSecurityParameters.FirstOrDefault(securityParameter => securityParameter.RestSecurityDefinition == matchingSecurityDefinition);
				serviceProcessDefinition.RestSecurityParameters.Remove(matchingSecurityParameter);
				// The process was changed in memory; registering it as an update target lets the
				// session persist that change.
				refactoringSession.AddUpdateModelTarget(serviceProcessDefinition);
			}

			//pass-through for any other used (ie. not-actionable e.g. SOAP refs )
		}

		private IRefactoringTargetUsage CreateRefactoringTarget(IFoundUsage o)
		{
			return new RefactoringTargetUsage(o, IsActionableRefactoringPredicate);;
		}
	}
}
