namespace Renravel.Dal.Interface
{
	using System.Xml.Linq;
	using Renravel.Dal.Interface.DataCarrier;

	/// <summary>
	/// Loads a synchronized-file collection from a log file path and serializes such a collection
	/// to an XDocument.
	/// </summary>
	public interface ISynchronizationDetailDao
	{
		SynchronizedFileCollection LoadSynchronizationData(string logFilePath);

		XDocument SerializeSynchronizationData(SynchronizedFileCollection synchronizedFileCollection);
	}
}
