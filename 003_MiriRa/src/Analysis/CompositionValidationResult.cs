/*
 * Pairs a validation message with the model definitions it affects; the constructor sets both
 * once, outside code can only read them, and ToString reports the message alone.
 */
namespace MiriRa.Analysis
{
    using System.Collections.Generic;
    using MiriRa.Common;
    using System.Runtime.CompilerServices;


    public class CompositionValidationResult
    {
        public string Message { get; private set; }

        public IEnumerable<IModelDefinition> ImpactedModels { get; private set; }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public CompositionValidationResult(string message, IEnumerable<IModelDefinition> impactedModels)
        {
            this.Message = message;
            this.ImpactedModels = impactedModels;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Impacted models are left out of the text; a null message yields just the prefix,
            // because string concatenation treats null as empty.
            return "Message: " + this.Message;
        }
    }
}
