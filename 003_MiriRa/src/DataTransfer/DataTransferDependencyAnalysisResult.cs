using System.Collections.Generic;
using System.Linq;

namespace MiriRa.DataTransfer
{
	/// <summary>
	/// Represents the results of a dependency analysis of data transfers
	/// </summary>
	public class DataTransferDependencyAnalysisResult
	{
		/// <summary>
		/// Built lazily from DependencyMap on first access and never rebuilt. Later changes to
		/// DependencyMap are not reflected here.
		/// </summary>
		private IDictionary<IDataTransferDefinition, HashSet<IDataTransferDefinition>> usageMap;

		/// <summary>
		/// Gets a dependency map, this maps the dependencies between the data transfers.<br/>
		/// The keys are the dependant data transfers, the HashSet values all are the data transfers
		/// that they are dependant upon.
		/// </summary>
		public IDictionary<IDataTransferDefinition, HashSet<IDataTransferDefinition>> DependencyMap { get; private set; }
		/// <summary>
		/// Gets a usage map, this maps the usage between the data transfers.<br/>
		/// The keys are the the users of the data transfer. The HashSet values the
		/// the data transfers that are being used.
		/// </summary>
		public IDictionary<IDataTransferDefinition, HashSet<IDataTransferDefinition>> UsageMap
		{
			get
			{
				if (usageMap == null)
				{
					usageMap = new Dictionary<IDataTransferDefinition, HashSet<IDataTransferDefinition>>();
					// Only keys of DependencyMap become keys here. A data transfer that appears
					// only as a dependency gets no entry.
					foreach (var dataTransferDefinition in DependencyMap.Keys)
					{
						// This inverts the dependency map by scanning every entry for every key.
						// For example, {A: {B}, B: {}} gives {A: {}, B: {A}}.
						usageMap[dataTransferDefinition] = new HashSet<IDataTransferDefinition>(DependencyMap
							.Where(entry => entry.Value.Contains(dataTransferDefinition)).Select(entry => entry.Key));
					}
				}

				return usageMap;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataTransferDependencyAnalysisResult"/> class.
		/// </summary>
		/// <param name="dependencyMap"></param>
		public DataTransferDependencyAnalysisResult(IDictionary<IDataTransferDefinition, HashSet<IDataTransferDefinition>> dependencyMap)
		{
			// The dictionary is stored as given, not copied. Changes the caller makes to it show
			// up in DependencyMap.
			DependencyMap = dependencyMap;
		}
	}
}
