/*
 * Holds a LoopType value together with a description string. The constructor only assigns both,
 * and each is a read-write property over a private field whose setter raises no change event.
 */
using System.Runtime.CompilerServices;
using MiriRa.Process;
using JetBrains.Annotations;

namespace Renravel.UI.View.ProcessEditor
{
    [PublicAPI]
    public class LoopTypeDescription
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoopTypeDescription(LoopType loopType, string description)
        {
            LoopType = loopType;
            Description = description;
        }

        public LoopType LoopType
        {
            get => loopType;
            set => loopType = value;
        }

        public string Description
        {
            get => description;
            set => description = value;
        }

        private LoopType loopType;
        private string description;
    }
}
