using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MiriRa.Data
{
    /// <summary>
    /// The result of the data entry dependency analysis
    /// </summary>
    public class DataDependencyAnalysisResult
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataDependencyAnalysisResult(IDictionary<DataEntry, HashSet<DataEntry>> dependencyMap)
        {
            // The map is stored as passed, without copying, so later changes to its sets show
            // through.
            DependencyMap = dependencyMap;
        }

        /// <summary>
        /// Gets the dependency map.
        /// - The keys are the data entries for which the dependencies are analysed.
        /// - The value collection is containing the dependencies.
        /// </summary>
        public IDictionary<DataEntry, HashSet<DataEntry>> DependencyMap { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    }
}
