/*
 * Pairs a display string with a separate value string.
 */
namespace EvneVex.UI
{
    public class ComboData
    {
        public string DisplayValue { get; set; }
        public string Value { get; set; }
    }
}
