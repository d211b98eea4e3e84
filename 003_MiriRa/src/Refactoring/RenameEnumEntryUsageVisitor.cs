using System;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;


namespace MiriRa.Refactoring
{

    /// <summary>
    /// Represents a visitor for renaming an enumeration value usage.
    /// </summary>
    public class RenameEnumEntryUsageVisitor : IEnumUsageVisitor
    {
        private readonly string newEnumValue;


        /// <summary>
        /// Initializes a new instance of the <see cref="RenameEnumEntryUsageVisitor"/> class.
        /// </summary>
        /// <param name="newEnumValue">The new name of the enumeration value.</param>
        public RenameEnumEntryUsageVisitor([NotNull] string newEnumValue)
        {
            // An empty replacement value is rejected here, so every expression this visitor
            // rewrites gets a non-empty enumeration value.
            Guard.EmptyArgument(newEnumValue, "newEnumValue");

            this.newEnumValue = newEnumValue;
        }


        /// <summary>
        /// Visits the specified variable assignment item usage and performs the necessary refactoring.
        /// </summary>
        /// <param name="variableAssignmentItemUsage">The assignment item usage.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
        public void Visit([NotNull] VariableAssignmentItemUsage variableAssignmentItemUsage)
        {
            try
            {
                // The null check sits inside the try block, so a null argument is also logged
                // before the exception is rethrown.
                Guard.NullArgument(variableAssignmentItemUsage, "variableAssignmentItemUsage");

                // Name usages are visited before value usages, and each nested usage is sent back
                // through this visitor so it reaches the matching Visit overload.
                foreach (IFoundUsage foundUsage in variableAssignmentItemUsage.NameUsages)
                {
                    foundUsage.Accept(this);
                }

                foreach (IFoundUsage foundUsage in variableAssignmentItemUsage.ValueUsages)
                {
                    foundUsage.Accept(this);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting [{0}]", variableAssignmentItemUsage);
                throw;
            }
        }


        /// <summary>
        /// Visits the specified expression enum usage and performs the necessary refactoring.
        /// </summary>
        /// <param name="expressionEnumUsage">The expression enum usage.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
        public void Visit([NotNull] ExpressionEnumUsage expressionEnumUsage)
        {
            try
            {
                Guard.NullArgument(expressionEnumUsage, "expressionEnumUsage");
                // The new value is assigned directly with no check against the old one, so every
                // usage passed in is overwritten whatever it held before.
                expressionEnumUsage.EnumExpression.EnumerationValue = newEnumValue;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting [{0}]", expressionEnumUsage);
                throw;
            }
        }
    }
}
