/*
 * Base for refactorings that may run only when the version control status permits a destructive
 * change.
 */
using Renravel.Dal.Interface;


namespace MiriRa.Refactoring
{
    public abstract class DestructiveRefactoringTask : RefactoringTask
    {
        protected override bool IsAvailable(VersionControlStatusInfo status)
        {
            return status.VersionControlStatus.IsAvailableForDestructiveChange();
        }
    }
}
