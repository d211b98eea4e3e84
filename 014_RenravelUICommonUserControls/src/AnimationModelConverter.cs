namespace Renravel.UI.Common.UserControls
{
	/// <summary>
	/// Direction an animation runs in.
	/// </summary>
	public enum AnimationOrientation
	{
		Vertical,
		Horizontal
	}

	/// <summary>
	/// Display state of a build stage.
	/// </summary>
	public enum BuildStageState
	{
		Default,
		Active,
		Complete,
		Error
	}
}
