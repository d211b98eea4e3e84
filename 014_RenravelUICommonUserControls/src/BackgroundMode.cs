/*
 * Names two background modes for a control: dark and light.
 */
namespace Renravel.UI.Common.UserControls
{
	public enum BackgroundMode
	{
		Dark,
		Light
	}
}
