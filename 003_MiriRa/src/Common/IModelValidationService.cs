/*
 * Validates a model definition into results; because the type parameter is contravariant, a
 * validator for a base definition type also serves derived types.
 */
#region

using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Validation;

#endregion

namespace MiriRa.Common
{
    public interface IModelValidationService<in TModelDefinition>
        where TModelDefinition : IModelDefinition
    {
        IEnumerable<ValidationResult> Validate(TModelDefinition modelDefinition, IOperatingContext operatingContext);
    }
}
