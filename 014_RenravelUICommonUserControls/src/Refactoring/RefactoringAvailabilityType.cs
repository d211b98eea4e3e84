/*
 * Three refactoring availability states: automatic, unavailable, or warn about a locked library.
 */
namespace Renravel.UI.Common.UserControls.Refactoring
{
	public enum RefactoringAvailabilityType
	{
		Automatic,
		Unavailable,
		WarnAffectsLockedLibrary
	}
}
