/*
 * Removes one service address from one service reference. FindTargets asks the usage finder for
 * usages of the address, keyed by both the address and its reference. It wraps each usage in a
 * refactoring target whose predicate accepts the address definition or a service process that
 * points at the address. PerformRefactoring takes each actionable target that ShouldUpdateTarget
 * confirms. It queues that target's model definition and resource, whichever are set, for removal
 * in the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
	public class RemoveServiceAddressRefactoringTask : RefactoringTask
	{
		public override string DisplayName => "Remove service address";

		public override string Description => $"Remove {SourceServiceAddress.Name} from {SourceServiceReference.DisplayName}";

		public IServiceReferenceDefinition SourceServiceReference { get; set; }

		public IServiceAddress SourceServiceAddress { get; set; }

		public RemoveServiceAddressRefactoringTask([NotNull] IServiceReferenceDefinition sourceServiceReference, [NotNull] IServiceAddress sourceServiceAddress)
		{
			Guard.NullArgument(sourceServiceReference, nameof(sourceServiceReference));
			Guard.NullArgument(sourceServiceAddress, nameof(sourceServiceAddress));

			SourceServiceReference = sourceServiceReference;
			SourceServiceAddress = sourceServiceAddress;
		}

		public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
		{
			try
			{
				var refactoringTargetUsages = UsageFinderService.Current.FindServiceAddressUsages(new ServiceAddressUsageSearchCriterion(SourceServiceAddress, SourceServiceReference), 
					openModelDefinitions, operatingContext, refactoringSession);

				return CreateRefactoringTargets(refactoringTargetUsages, CreateRefactoringTargetUsage);
			}
			catch (Exception ex)
			{
				// The message names both the reference and the address, so the failing pair can be
				// identified. The bare throw then rethrows the original exception unchanged.
				ExceptionLogger.LogException(ex, "finding refactoring targets for removing the service reference: [{0}] service address: [{1}]",
					SourceServiceReference.Name, SourceServiceAddress.Name);

				throw;
			}
		}

		protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
			List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
		{
			if (SourceServiceAddress != null)
			{
				foreach (var refactoringTarget in availableTargets.Where(targetUsage => targetUsage.IsActionable()))
				{
					if (ShouldUpdateTarget(refactoringTarget))
					{
						// A target may carry a model definition, a resource or both. Each non-null
						// one is queued for removal through its own session call.
						if (refactoringTarget.TargetModelDefinition != null)
							refactoringSession.AddRemoveModelTarget(refactoringTarget.TargetModelDefinition);

						if (refactoringTarget.TargetModelDefinitionResource != null)
							refactoringSession.AddRemoveModelResourceTarget(refactoringTarget.TargetModelDefinitionResource);
					}
				}
			}
		}

		/// <summary>
		/// Returns true in two cases. The first is when the target resource equals the source
		/// address and is owned by the source reference. The second is when the target model is a
		/// web service process whose process reference points at the source address. For example,
		/// an equal address owned by a different reference fails the first test and passes only if
		/// the target is such a process.
		/// </summary>
		private bool ShouldUpdateTarget(IRefactoringTargetUsage targetUsage)
		{
			var serviceAddress = targetUsage.TargetModelDefinitionResource as IServiceAddress;

			if (serviceAddress != null && serviceAddress.Equals(SourceServiceAddress))
			{
				var owner = serviceAddress.Owner;

				//if its the correct service address, but on a different service reference then continue because no update is necessary
				if (owner != null && owner.Equals(SourceServiceReference))
				{
					return true;
				}
			}

			var definition = targetUsage.TargetModelDefinition as IWebServiceProcessDefinition;

			if (definition != null)
			{
				var serviceAddressReference = definition.ServiceAddressProcessReference.ServiceAddress;

				if (serviceAddressReference != null && serviceAddressReference.Equals(SourceServiceAddress))
				{
					return true;
				}
			}

			return false;
		}

		private IRefactoringTargetUsage CreateRefactoringTargetUsage(IFoundUsage foundUsage)
		{
			return new RefactoringTargetUsage(foundUsage, usage =>
			{
				if (usage.UsageLocation.LocationType == UsageLocationType.ServiceAddressDefinition)
				{
					return true;
				}

				var location = usage.UsageLocation as ServiceProcessDefinitionUsageLocation;

				// The static object.Equals tolerates nulls. A process with no service address
				// simply fails the match instead of throwing here.
				if (location != null && Equals(location.Location.ServiceAddressProcessReference.ServiceAddress, SourceServiceAddress))
				{
					return true;
				}

				return false;
			});
		}
	}
}
