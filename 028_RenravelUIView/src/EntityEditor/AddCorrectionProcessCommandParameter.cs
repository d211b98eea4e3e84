/*
 * Bundles a correction process definition and correction type, fixed when constructed, with an
 * owner event that callers may assign later, for passing as a single command parameter.
 */
using MiriRa.Process;
using MiriRa.CorrectionProcess;

namespace Renravel.UI.View.EntityEditor
{
	public class AddCorrectionProcessCommandParameter
	{
		public EventDefinition OwnerEvent
		{
			get;
			set;
		}

		public ICorrectionProcessDefinition ProcessDefinition
		{
			get;
			private set;
		}

		public CorrectionType CorrectionType
		{
			get;
			private set;
		}

		public AddCorrectionProcessCommandParameter(ICorrectionProcessDefinition processDefinition, CorrectionType correctionType)
		{
			ProcessDefinition = processDefinition;
			CorrectionType = correctionType;
		}
	}
}
