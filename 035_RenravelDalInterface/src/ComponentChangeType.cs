/*
 * Lists the kinds of change a component can undergo; the first six carry display names through
 * FriendlyName, the last two carry none.
 */
namespace Renravel.Dal.Interface
{
	using Renravel.Common.Attribute;

	public enum ComponentChangeType
	{
		[FriendlyName("Added")] Add,

        [FriendlyName("Multiple")] Batch,

        [FriendlyName("Deleted")] Delete,

		[FriendlyName("Edited")] Edit,

        [FriendlyName("Renamed")] Rename,

        [FriendlyName("Unknown")] Unknown,
		ModelActionComponent,
		None,
	}
}
