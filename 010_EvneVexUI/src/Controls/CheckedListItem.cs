/*
 * A mutable data holder that pairs a display name and a checked flag with an arbitrary Tag object.
 */
namespace EvneVex.UI.Controls
{
	public class CheckedListItem
	{
		public object Tag { get; set; }

		public string Name { get; set; }

		public bool IsChecked { get; set; }
	}
}
