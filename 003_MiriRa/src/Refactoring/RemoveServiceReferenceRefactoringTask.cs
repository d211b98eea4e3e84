/*
 * Plans removal of a web service reference and of the models tied to it. FindTargets asks the
 * usage finder for usages of the reference and drops process usages inside data transfers that the
 * reference originated. It wraps the remaining usages as targets whose actionability comes from
 * IsActionableRefactoringPredicate. PerformRefactoring later takes the actionable targets that
 * IsServiceUsage accepts and schedules each one's model, or its resource when no model is set, for
 * removal on the session. Nothing is deleted directly; the session carries out the scheduled
 * removals.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.View;
using System.Collections.Generic;
using System.Linq;
using MiriRa.Process;
using MiriRa.WebService;
using MiriRa.BoundedContext;
using Renravel.Common.Utility;
using MiriRa.DataTransfer;

namespace MiriRa.Refactoring
{
	public class RemoveServiceReferenceRefactoringTask : DestructiveRefactoringTask
	{
		public override string Description
		{
			get { return $"Remove Web Service {ServiceReferenceDefinition.Name}"; }
		}

		public override bool AllowDirtyModels
		{
			get { return false; }
		}

		public override string DisplayName
		{
			get { return "Remove Web Service"; }
		}

		/// <summary>
		/// Set only by the constructor. PerformRefactoring does nothing when it is null.
		/// </summary>
		public IServiceReferenceDefinition ServiceReferenceDefinition { get; private set; }

		public RemoveServiceReferenceRefactoringTask(IServiceReferenceDefinition serviceReferenceDefinition)
		{
			ServiceReferenceDefinition = serviceReferenceDefinition;
		}

		public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
		{
			try
			{
				IList<IFoundUsage> foundUsages = UsageFinderService.Current.FindServiceReferenceUsages(new ServiceReferenceUsageSearchCriterion(ServiceReferenceDefinition),
					openModelDefinitions, operatingContext, refactoringSession);
				var filteredUsages = GetIgnoredServiceProcessDataTransferUsages(foundUsages);
				// Except uses the default equality of the usage objects, so a usage is dropped
				// only when it equals an entry in the filtered list.
				return CreateRefactoringTargets(foundUsages.Except(filteredUsages).ToList(), CreateRefactoringTarget);
			}
			catch (System.Exception exception)
			{
				// The exception is logged with the reference as context and then rethrown with a
				// bare throw, so the caller still sees the original stack trace.
				ExceptionLogger.LogException(exception, "finding refactoring targets for removing the service reference [{0}]", ServiceReferenceDefinition);
				throw;
			}
		}
		//For usages of process that are data transfers of a service process should be ignored since there will be a refactoring usage for 'webservice' of original operation (e.g.EntityValidate)
		private IList<IFoundUsage> GetIgnoredServiceProcessDataTransferUsages(IList<IFoundUsage> foundUsages)
		{
			var filteredUsages = new List<IFoundUsage>();
			// Only process node and process parameter usages are candidates for filtering. A usage
			// stays in the results when its model is not a process, or when its process is not
			// owned by a data transfer originated by this reference.
			foreach (var usage in foundUsages.Where(usage => usage.UsageLocation.LocationType == UsageLocationType.ProcessNode || usage.UsageLocation.LocationType == UsageLocationType.ProcessParameter))
			{
				var owningProcess = usage.UsageLocation.ModelDefinition as IProcessDefinition;
				if (owningProcess != null)
				{
					var transferDefinition = owningProcess.Owner as IDataTransferDefinition;
					if (transferDefinition != null && Equals(transferDefinition.Originator, ServiceReferenceDefinition))
					{
						filteredUsages.Add(usage);
					}
				}
			}
			return filteredUsages;
		}

		/// <summary>
		/// True when the usage is the reference itself, an address the reference owns, a service
		/// process that points at it, a data transfer it originated, or a process owned by such a
		/// data transfer. Any other usage is reported but left unchanged.
		/// </summary>
		private bool IsActionableRefactoringPredicate(IFoundUsage o)
		{
			if (o.UsageLocation.LocationType == UsageLocationType.ServiceReferenceDefinition && Equals(o.UsageLocation.ModelDefinition, ServiceReferenceDefinition))
			{
				return true;
			}
			if (o.UsageLocation is ServiceAddressUsageLocation && Equals(((ServiceAddressUsageLocation) o.UsageLocation).Location.Owner, ServiceReferenceDefinition))
			{
				return true;
			}
			if (o.UsageLocation is ServiceProcessDefinitionUsageLocation && Equals(((ServiceProcessDefinitionUsageLocation) o.UsageLocation).Location.ServiceReference, ServiceReferenceDefinition))
			{
				return true;
			}
			if (o.UsageLocation is DataTransferDefinitionUsageLocation && Equals(((DataTransferDefinitionUsageLocation) o.UsageLocation).Location.Originator, ServiceReferenceDefinition))
			{
				return true;
			}
			if (o.UsageLocation is ProcessDefinitionUsageLocation)
			{
				var owningDataTransfer = ((ProcessDefinitionUsageLocation) o.UsageLocation).Location.Owner as IDataTransferDefinition;
				if (owningDataTransfer != null && Equals(owningDataTransfer.Originator, ServiceReferenceDefinition))
				{
					return true;
				}
			}

			return false;
		}

		protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
		{
			if (ServiceReferenceDefinition != null)
			{
				// Of the actionable targets, only those IsServiceUsage accepts are handled. A
				// target with a model is removed as a model; one with only a resource is removed
				// as a resource; one with neither is skipped.
				foreach (var targetUsage in availableTargets.Where(targetUsage => targetUsage.IsActionable()))
				{
					if (IsServiceUsage(targetUsage))
					{
						if(targetUsage.TargetModelDefinition != null)
						{
							refactoringSession.AddRemoveModelTarget(targetUsage.TargetModelDefinition);
						}
						else if(targetUsage.TargetModelDefinitionResource != null)
						{
							refactoringSession.AddRemoveModelResourceTarget(targetUsage.TargetModelDefinitionResource);
						}
						
					}
				}
			}
		}

		/// <summary>
		/// Web service, service process and data operation model types all qualify, as do service
		/// addresses, service process definitions and data transfers, without checking which
		/// reference they belong to. A plain process qualifies only when it is owned by a data
		/// transfer this reference originated.
		/// </summary>
		private bool IsServiceUsage(IRefactoringTargetUsage targetUsage)
		{
			
			if (targetUsage.TargetModelDefinition != null)
			{
				if (targetUsage.TargetModelDefinition.ModelType == ModelType.WebService
					|| targetUsage.TargetModelDefinition.ModelType == ModelType.ServiceProcess
					|| targetUsage.TargetModelDefinition.ModelType == ModelType.DataOperation)
				{
					return true;
				}
			}

			if (targetUsage.TargetModelDefinitionResource is IServiceAddress)
			{
				return true;
			}

			if (targetUsage.TargetModelDefinition is IServiceProcessDefinition)
			{
				return true;
			}

			if (targetUsage.TargetModelDefinition is IDataTransferDefinition)
			{
				return true;
			}

			var usageProcess = targetUsage.TargetModelDefinition as IProcessDefinition;
			if (usageProcess != null)
			{
				var ownerTransfer = usageProcess.Owner as IDataTransferDefinition;
				if (ownerTransfer != null && Equals(ownerTransfer.Originator, ServiceReferenceDefinition))
				{
					return true;
				}
			}

			return false;
		}

		private IRefactoringTargetUsage CreateRefactoringTarget(IFoundUsage found)
		{			
			return new RefactoringTargetUsage(found, IsActionableRefactoringPredicate);
		}
	}
}
