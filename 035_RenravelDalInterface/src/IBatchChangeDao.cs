/*
 * Loads a project's batch change records from a configuration path and turns a set of them back
 * into an XML document for that project.
 */
namespace Renravel.Dal.Interface
{
	using System.Collections.Generic;
	using System.Xml.Linq;
	using Renravel.Dal.Interface.DataCarrier;

	public interface IBatchChangeDao
	{
		IEnumerable<BatchChangeDco> LoadBatchChanges(string projectPath, string configPath);
		XDocument SerializeBatchChangeData(string projectPath, IEnumerable<BatchChangeDco> batchChangeDcos);
	}
}
