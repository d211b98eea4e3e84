/*
 * Wraps a found usage so that it always counts as actionable, through both its predicate and its
 * override.
 */
namespace MiriRa.Refactoring
{
	using System.Runtime.CompilerServices;

	internal class DefaultRefactoringTargetUsage : RefactoringTargetUsage
	{
		public DefaultRefactoringTargetUsage(IFoundUsage usage)
			: base(usage, foundUsage => true)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool IsActionable()
		{
			return true;
		}
	}
}
