using System.Collections.Generic;
using VelroLor.Grammar.Common.Interface;

namespace VelroLor.Grammar.Common.Configuration
{
    /// <summary>
    /// Holds the view element settings settings that will be used to generate source code
    /// </summary>
    public class ViewElementSettings : IViewElementSettings
    {
        /// <summary>
        /// Gets or sets a disctionary of ViewElements and their concrete dynamic types
        /// </summary>
        public Dictionary<string, List<string>> SingleViewElementDynamicTypes { get; set; }

        /// <summary>
        /// Gets or sets the fully qualified concrete view element dynamic types implementation
        /// </summary>
        public List<string> ViewElementDynamicTypes { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets the fully qualified ViewElement base type and within the same library concrete dynamic types
        /// </summary>
        public List<string> BaseViewElementDynamicTypes { get; set; } = new List<string>();
    }
}
