/*
 * Base for sequences; ValidateSequence does nothing unless a subclass overrides it.
 */
using VelroLor.Resources;

namespace VelroLor.Sequences
{
    public abstract class SequenceBase
    {
        internal virtual void ValidateSequence()
        {

        }
    }
}
