/*
 * Decides whether an enumeration type and entry name refer to one particular enum entry. The
 * searched type, the entry name and an operating context are fixed at construction. IsMatch
 * accepts the same type by id, or any type that derives from it within that context, and then
 * requires the entry name to match exactly.
 */
namespace MiriRa.Refactoring
{
    using Renravel.Common;
    using BoundedContext;
    using Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using System;
    using System.Runtime.CompilerServices;
    using TypeDefinition;

    public class EnumUsageSearchCriterion : SearchCriterion
    {
        private readonly string enumEntryValue;
        private readonly ITypeDefinition enumType;
        private readonly IOperatingContext operatingContext;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public EnumUsageSearchCriterion(
            [NotNull]ITypeDefinition enumType,
            [NotNull]string enumEntryValue,
            [NotNull]IOperatingContext operatingContext)
        {
            Guard.NullArgument(enumType, nameof(enumType));
            // The entry name is checked with EmptyArgument rather than NullArgument, the same
            // check IsMatch applies to the candidate name.
            Guard.EmptyArgument(enumEntryValue, nameof(enumEntryValue));
            Guard.NullArgument(operatingContext, nameof(operatingContext));

            this.enumType = enumType;
            this.enumEntryValue = enumEntryValue;
            this.operatingContext = operatingContext;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsMatch([NotNull]ITypeDefinition enumType, [NotNull]string enumEntryValue, UsageLocationType usageLocation, out UsageType usageType)
        {
            try
            {
                Guard.NullArgument(enumType, nameof(enumType));
                Guard.EmptyArgument(enumEntryValue, nameof(enumEntryValue));

                usageType = UsageType.None;
                // The id comparison is tried first, and DerivesFrom is only consulted when the ids
                // differ. For example, a candidate type that derives from the searched enum still
                // passes this test.
                if (this.enumType.Id == enumType.Id || enumType.DerivesFrom(this.enumType, this.operatingContext))
                {
                    // Ordinal, case-sensitive comparison, so "Active" does not match "active". The
                    // location type argument plays no part in the decision.
                    if (enumEntryValue == this.enumEntryValue)
                    {
                        usageType = UsageType.Reference;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if criterion [{0}] is matched", this);

                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"EnumType: {this.enumType}, EnumEntryName: {this.enumEntryValue}";
        }
    }
}
