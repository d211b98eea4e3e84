/*
 * Validation counterpart of the implementation project context: view elements are never included,
 * and processes owned by a LocalAction model are excluded before the remaining processes go to the
 * inherited check.
 */
using System;
using Renravel.Common;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.View;

namespace MiriRa.BoundedContext
{
	public class ImplementationProjectValidationContext : ImplementationProjectContext, IValidationContext
	{
		public ImplementationProjectValidationContext(IProjectDefinition projectDefinition)
			: base(projectDefinition)
		{
		}

		public override bool CanInclude(IViewElementDefinition viewElementDefinition)
		{
			try
			{
				return false;
			}
			catch (Exception ex) when (ex.LogException("determining if the view element [{0}] exists in the context [{1}]", viewElementDefinition, GetType().Name))
			{
				throw;
			}
		}

		public override bool CanInclude(IProcessDefinition processDefinition)
		{
			try
			{
				// A null process or owner makes this line throw a NullReferenceException, which is
				// passed to LogException and rethrown.
				if (processDefinition.Owner.ModelType == ModelType.LocalAction)
				{
					return false;
				}

				return base.CanInclude(processDefinition);
			}
			catch (Exception ex) when (ex.LogException("determining if the process definition [{0}] exists in the context [{1}]", processDefinition, GetType().Name))
			{
				throw;
			}
		}
	}
}
