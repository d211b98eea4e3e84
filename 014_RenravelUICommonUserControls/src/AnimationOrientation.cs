/*
 * Names the two axes, vertical and horizontal, that an animation can follow.
 */
namespace Renravel.UI.Common.UserControls
{
	public enum AnimationOrientation
	{
		Vertical,
		Horizontal
	}
}
