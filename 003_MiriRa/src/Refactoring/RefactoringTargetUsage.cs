/*
 * Pairs a found usage with an optional predicate that decides whether the usage may be acted on.
 * The target model definition and resource are read through the usage's location on each access,
 * not stored. The constructor stores the predicate, and IsActionable runs it only when called.
 */
namespace MiriRa.Refactoring
{
	using Common;
	using Renravel.Common;
	using Renravel.Common.Attribute;
	using Renravel.Common.Utility;
	using System;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;

	internal class RefactoringTargetUsage : IRefactoringTargetUsage, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public IModelDefinition TargetModelDefinition => Usage.UsageLocation.ModelDefinition;

		public IModelDefinitionResource TargetModelDefinitionResource => Usage.UsageLocation.ModelDefinitionResource;

		public IFoundUsage Usage { get; private set; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RefactoringTargetUsage([NotNull] IFoundUsage usage, [CanBeNull] Func<IFoundUsage, bool> isActionablePredicate)
		{
			// A null usage is rejected because both target properties dereference it.
			Guard.NullArgument(usage, nameof(usage));

			Usage = usage;
			_isActionablePredicate = isActionablePredicate;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual bool IsActionable()
		{
			try
			{
				// A null predicate passed to the constructor means the usage is actionable.
				return _isActionablePredicate?.Invoke(Usage) ?? true;
			}
			catch (Exception ex)
			{
				// A predicate that throws is logged together with the usage and then rethrown, so
				// callers filtering targets still see the original exception.
				ExceptionLogger.LogException(ex, "determining whether usage [{0}] is actionable", Usage);
				throw;
			}
		}

		private readonly Func<IFoundUsage, bool> _isActionablePredicate;
	}
}
