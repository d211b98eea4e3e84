using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.Validation;

namespace MiriRa.View
{
    /// <summary>
    /// Represents the service functions for validating <see cref="IViewElementPackDefinition" /> elements.
    /// </summary>
    public class ViewElementPackValidationService
        : IModelValidationService<IViewElementPackDefinition>
    {
        /// <summary>
        /// Validates the specified view element pack as required by the specified operating context.
        /// </summary>
        /// <param name="viewElementPackDefinition">The <see cref="IViewElementPackDefinition" /> to be validated.</param>
        /// <param name="operatingContext">The <see cref="OperatingContext" /> of interaction.</param>
        /// <returns>An <see cref="IEnumerable{T}" /> of <see cref="ValidationResult" /> instances.</returns>
        public IEnumerable<ValidationResult> Validate(IViewElementPackDefinition viewElementPackDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // Union removes duplicate results between the two sets, and both sources are lazy
                // iterators, so checks run only when the caller enumerates the result.
                return ValidateSelf(viewElementPackDefinition).Union(ValidateProperties(viewElementPackDefinition));
            }
            catch (Exception e)
            {
                // This catch covers only building the query; exceptions raised later while the
                // lazy results are enumerated are not logged here.
                ExceptionLogger.LogException(e, "validating element pack [{0}]", viewElementPackDefinition);
                throw;
            }
        }

        /// <summary>
        /// Validates the specified view element pack.
        /// </summary>
        /// <param name="viewElementPackDefinition">The <see cref="IViewElementPackDefinition" /> to be validated.</param>
        /// <returns>An <see cref="IEnumerable{T}" /> of <see cref="ValidationResult" /> instances.</returns>
        private IEnumerable<ValidationResult> ValidateSelf(IViewElementPackDefinition viewElementPackDefinition)
        {
            // Check whether the element pack is missing.
            if (viewElementPackDefinition.IsMissingModel)
            {
                // A missing pack still goes on to the Merged From and property checks, so several
                // errors may be reported for one pack.
                yield return ValidationResult.CreateMissingItemError(viewElementPackDefinition, $"The element pack '{viewElementPackDefinition.Name}' is missing");
            }

            // If the definition is an extended element pack, check whether its 'Merged From' is missing.
            if (viewElementPackDefinition is IExtendedViewElementPackDefinition extendedViewElementPackDefinition &&
                extendedViewElementPackDefinition.MergedFrom.IsMissingModel)
            {
                // Reported against the extended pack itself, not against the Merged From pack.
                yield return ValidationResult.CreateMissingItemError(viewElementPackDefinition, $"The 'Merged From' element pack of '{viewElementPackDefinition.Name}' is missing");
            }
        }

        /// <summary>
        /// Validates the properties of the specified view element pack.
        /// </summary>
        /// <param name="viewElementPackDefinition">The <see cref="IViewElementPackDefinition" /> to be validated.</param>
        /// <returns>An <see cref="IEnumerable{T}" /> of <see cref="ValidationResult" /> instances.</returns>
        private IEnumerable<ValidationResult> ValidateProperties(IViewElementPackDefinition viewElementPackDefinition)
        {

            // Ensure that the data types of all simple properties are available.
            foreach (SimpleEntityDefinitionProperty simpleProperty in viewElementPackDefinition.Properties.SimpleProperties)
            {
                // Yields one error for each simple property whose data type is missing.
                if (simpleProperty.DataType.IsMissing())
                {
                    yield return ValidationResult.CreateMissingItemError(viewElementPackDefinition, $"The element pack associated with the property '{simpleProperty.Name}' is missing.");
                }
            }
        }
    }
}
