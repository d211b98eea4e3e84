/*
 * Holds the identifiers and options for opening the process editor, built either directly from an
 * owner model id or by reading string values out of Prism navigation parameters by property name.
 * The direct constructors supply a new process id when none is given and allow renaming.
 */
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using MiriRa.CorrectionProcess;
using Prism.Regions;
using System;

namespace Renravel.UI.View.ProcessEditor
{
	public class ProcessEditorNavigationParameters : RenravelNavigationParameters
	{
		public Identifier ProcessId { get; private set; }
	
		public Identifier OwnerModelId { get; private set; }

		public MiriRa.CorrectionProcess.CorrectionType CorrectionType { get; set; }

		public Identifier ForwardProcessId { get; set; }
		public bool CanRename { get; set; }

		public ProcessEditorNavigationParameters(Identifier ownerModelId) : this(ownerModelId, null)
		{
		}

		public ProcessEditorNavigationParameters(Identifier ownerModelId, Identifier processId)
		{
			OwnerModelId = ownerModelId;
			// A null processId gets a fresh GUID identifier, so ProcessId is always set on this
			// path.
			ProcessId = processId ?? GuidIdentifier.NewGuid;
			CanRename = true;

		}

		public ProcessEditorNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters)
		{
			Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));
			var processId = navigationUriQueryParameters.GetValue<string>(nameof(ProcessId));
			var ownerModelId = navigationUriQueryParameters.GetValue<string>(nameof(OwnerModelId));
			var forwardProcessId = navigationUriQueryParameters.GetValue<string>(nameof(ForwardProcessId));
			var correctionType = navigationUriQueryParameters.GetValue<string>(nameof(CorrectionType));
			// Empty or absent values leave the matching identifier null.
			if (processId.IsNotEmpty())
			{
				ProcessId = Identifier.Parse(processId);
			}
			if (ownerModelId.IsNotEmpty())
			{
				OwnerModelId = Identifier.Parse(ownerModelId);
			}
			if (forwardProcessId.IsNotEmpty())
			{
				ForwardProcessId = Identifier.Parse(forwardProcessId);
				// CorrectionType is read only when a forward process id is present; otherwise it
				// keeps its default.
				if (correctionType.IsNotEmpty())
				{
					CorrectionType = correctionType.ToEnum<CorrectionType>();
				}
			}
			// Unlike the other keys, "CanRename" must hold a boolean string; a missing or
			// non-boolean value makes parsing throw.
			this.CanRename = bool.Parse(Convert.ToString(navigationUriQueryParameters["CanRename"]));
		}
	}
}
