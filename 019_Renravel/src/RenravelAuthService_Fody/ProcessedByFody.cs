/*
 * Holds two internal version-string constants that no code in this document reads.
 */
namespace RenravelAuthService_Fody
{
    internal class ProcessedByFody
    {
        internal const string FodyVersion = "6.1.1.0";
        internal const string Costura = "4.1.0.0";
    }
}
