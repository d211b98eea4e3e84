/*
 * A sequence that adds nothing and keeps the base class's empty validation.
 */
namespace VelroLor.Sequences
{
    public class MaintenanceSequence : SequenceBase
    {

    }
}
