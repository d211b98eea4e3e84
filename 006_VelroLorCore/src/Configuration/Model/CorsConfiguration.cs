/*
 * Holds one CORS origin, bound from an entry of the Cors section.
 */
namespace VelroLor.Core.Configuration.Model
{
    public class CorsConfiguration
    {
        public string Origin { get; set; }
    }
}
