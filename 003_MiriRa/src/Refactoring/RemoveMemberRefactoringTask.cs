/*
 * Removes one property, identified by its id, from the source type and from the target models
 * whose usages qualify. Targets combine member usages with parent-reference usages, and each
 * target is actionable only when its location is a property location. Removal runs only when the
 * source type's model owns the root of the property. Each changed model is registered with the
 * session for update.
 */
using Renravel.Common.Attribute;

namespace MiriRa.Refactoring
{
	using BoundedContext;
	using Common;
	using Entity;
	using System.Linq;
	using Renravel.Common;
	using Renravel.Common.Identifiers;
	using Renravel.Common.Utility;
	using TypeDefinition;
	using System;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;

	public class RemoveMemberRefactoringTask : RefactoringTask
	{
		public override string DisplayName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return "Remove property"; }
		}

		public override string Description
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return "Remove " + MemberName + " from " + SourceType.DisplayName; }
		}

		public ITypeDefinition SourceType { get; private set; }

		public string MemberName { get; private set; }

		public Identifier MemberId { get; private set; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RemoveMemberRefactoringTask([NotNull] ITypeDefinition sourceType, [NotNull] string memberName, [NotNull] Identifier memberId)
		{
			Guard.NullArgument(sourceType, nameof(sourceType));
			Guard.EmptyArgument(memberName, nameof(memberName));
			Guard.NullArgument(memberId, nameof(memberId));

			SourceType = sourceType;
			MemberName = memberName;
			MemberId = memberId;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
		{
			try
			{
				var memberUsages = UsageFinderService.Current.FindMemberUsages(new MemberUsageSearchCriterion(SourceType, MemberName, operatingContext), openModelDefinitions, operatingContext, refactoringSession);
				var parentUsages = ParentReferenceUsageFinderHelper.FindParentReferenceUsages(SourceType, MemberName, openModelDefinitions, operatingContext, refactoringSession);

				// Parent-reference usages are appended in place to the member usage list, so the
				// targets contain both kinds.
				if (parentUsages.IsNotEmpty())
				{
					memberUsages.AddRange(parentUsages);
				}

				// Usages whose location is not a PropertyUsageLocation still go through the
				// availability and immutability checks in ApplyRefactoring, but removal skips
				// them.
				return CreateRefactoringTargets(memberUsages, usage => new RefactoringTargetUsage(usage, usg => usg.UsageLocation is PropertyUsageLocation));
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding targets for removing member [{0}] on [{1}]", MemberName, SourceType);
				throw;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
		{
			var entityDefinition = SourceType.InnerTypeDefinition.ModelDefinition as IPropertiesProviderModelDefinition;
			if (entityDefinition != null)
			{
				var property = entityDefinition.Properties.FirstOrDefault(o => Equals(o.Id, MemberId));
				// The property must exist in the source type's model, and its root property must
				// have the same owner; otherwise nothing is removed anywhere.
				if (property != null && Equals(property.FindRootProperty().Owner, property.Owner))
				{
					// The location check repeats the predicate given in FindTargets, so it still
					// holds when IsActionable is overridden.
					var actionableTargets = availableTargets.Where(targetUsage => targetUsage.IsActionable() && targetUsage.Usage.UsageLocation is PropertyUsageLocation);
					foreach (var targetUsage in actionableTargets)
					{
						var targetEntityDef = targetUsage.TargetModelDefinition as IPropertiesProviderModelDefinition;
						if (targetEntityDef != null)
						{
							// Matching uses MemberId, not the name, so each target model drops
							// every property carrying that id; targets whose model is not a
							// property provider are skipped.
							targetEntityDef.Properties.RemovePropertiesWhere(o => Equals(o.Id, MemberId));
							refactoringSession.AddUpdateModelTarget(targetEntityDef);
						}
					}
				}
			}
		}
	}
}
