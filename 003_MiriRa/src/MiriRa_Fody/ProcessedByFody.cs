/*
 * Holds three internal string constants that carry version numbers, one for each named entry.
 */
namespace MiriRa_Fody
{
    internal class ProcessedByFody
    {
        internal const string FodyVersion = "6.1.1.0";
        internal const string PropertyChanged = "3.2.8.0";
        internal const string PropertyChanging = "1.30.1.0";
    }
}
