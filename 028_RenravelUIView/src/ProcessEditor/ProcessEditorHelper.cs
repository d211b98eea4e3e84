using System;
using System.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;

namespace Renravel.UI.View.ProcessEditor
{
	/// <summary>
	/// Decides whether the edited process may be saved or renamed; one instance caches the
	/// graph-availability result, so make a new instance when the process or its owner changes.
	/// </summary>
	public class ProcessEditorHelper
	{
		private bool mIsAvailability;
		private bool mCanDetermineRenameProcess;

		public IProjectDefinition ProjectDefinition { get; private set; }

		public IOperatingContext OperatingContext { get; private set; }

		public IProcessDefinition ProcessDefinition { get; private set; }

		public bool CanRenameByDefault { get; private set; }


		/// <summary>
		/// No null checks; CanSaveProcess dereferences ProcessDefinition and its Owner.
		/// </summary>
		public ProcessEditorHelper(IProjectDefinition projectDefinition, IOperatingContext operatingContext, IProcessDefinition processDefinition, bool canRenameByDefault)
		{
			ProjectDefinition = projectDefinition;
			OperatingContext = operatingContext;
			ProcessDefinition = processDefinition;
			CanRenameByDefault = canRenameByDefault;
		}

		public bool CanSaveProcess()
		{
			try
			{
				// Cannot save if name is empty
				if (ProcessDefinition.Name.IsNullOrEmpty())
				{
					return false;
				}
				// Cannot save if model is not complete
				if (ProcessDefinition.Owner.IsMissingModel)
				{
					return false;
				}
				// Cannot save if process is duplicate
				return !IsDuplicateProcess();
			}
			catch (Exception e)
			{
				// Unexpected exception
				ExceptionLogger.LogException(e, "determining whether we can save the process [{0}]", ProcessDefinition);
				// Rethrow after logging keeps the original stack trace for the caller.
				throw;
			}
		}


		public bool CanRenameProcess()
		{
			try
			{
				// Renaming is not allowed by default; can't rename
				if (!CanRenameByDefault)
				{
					return false;
				}

				// The availability is cached after the first check to improve performance.
				if ((mCanDetermineRenameProcess) && (!mIsAvailability))
				{
					return false;
				}

				// Only check availability once
				if (!mCanDetermineRenameProcess)
				{
					// Computed once and never reset, so later changes to the owner's process
					// properties are not seen by this instance.
					mIsAvailability = IsProcessGraphAvailable();
					// Remember the availability after the first check for future-performance reasons.
					mCanDetermineRenameProcess = true;
					// Rename depends on whether a process graph is available
					return mIsAvailability && CanSaveProcess();
				}

				// If everything else succeeded, also confirm that the process can be saved
				return CanSaveProcess();
			}
			catch (Exception e)
			{
				// Unexpected exception
				ExceptionLogger.LogException(e, "determining whether we can rename the process [{0}]", ProcessDefinition);
				throw;
			}
		}


		private bool IsDuplicateProcess()
		{
			// Stays false when no service is found for the model type or the service lacks the
			// interface, so such processes count as not duplicate.
			bool savingResult = false;
			// Is applicable for modeled entity definitions only
			ModelDefinitionServicesUtil.ForModelType(ProcessDefinition.Owner.ModelType, modelDefinitionService =>
			{
				var propertiesProperModelService = modelDefinitionService as IPropertiesProviderModelDefinitionServiceBase;
				if (propertiesProperModelService != null)
				{
					savingResult = propertiesProperModelService.IsDuplicateProcess(ProcessDefinition, OperatingContext);
				}
			});
			return savingResult;
		}


		private bool IsProcessGraphAvailable()
		{
			// Stays false when no property refers to this process or no suitable service handles
			// the model type.
			bool availabilityResult = false;
			// The owner of the process definition
			IPropertiesProviderModelDefinition entityDefinition = ProcessDefinition.Owner;
			// The first process-defining behavior of this entity for this process.
			ProcessEntityDefinitionProperty behavior = entityDefinition.ProcessProperties.FirstOrDefault((x => x.ProcessDefinition.Id == ProcessDefinition.Id));
			// Does this entity have an applicable ProcessBehavior?
			if (behavior != null)
			{
				ModelDefinitionServicesUtil.ForModelType(entityDefinition.ModelType, modelDefinitionService =>
				{
					var propertiesProperModelService = modelDefinitionService as IPropertiesProviderModelDefinitionServiceBase;
					if (propertiesProperModelService != null)
					{
						availabilityResult = propertiesProperModelService.IsProcessGraphAvailable(behavior, ProjectDefinition.Context, ProjectDefinition);
					}
				});
			}
			return availabilityResult;
		}
	}
}
