/*
 * Four states of a build stage: default, active, complete and error.
 */
namespace Renravel.UI.Common.UserControls
{
	public enum BuildStageState
	{
		Default,
		Active,
		Complete,
		Error
	}
}
