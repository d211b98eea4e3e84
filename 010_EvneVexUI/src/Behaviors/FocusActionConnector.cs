/*
 * A connector type carrying FocusConnectorActionArgs, whose ItemPath names the item for
 * FocusUtilities to focus; the parameterless constructor gives an empty path.
 */
namespace EvneVex.UI.Behaviors
{
	public class FocusActionConnector : ViewActionConnector<FocusConnectorActionArgs>
	{
		protected override bool SupportDeferredActions
		{
			get
			{
				return true;
			}
		}
	}

	public class FocusConnectorActionArgs
	{
		public FocusConnectorActionArgs() :
			this(string.Empty)
		{
		}

		public FocusConnectorActionArgs(string itemPath)
		{
			ItemPath = itemPath;
		}

		public string ItemPath { get; }
	}
}
