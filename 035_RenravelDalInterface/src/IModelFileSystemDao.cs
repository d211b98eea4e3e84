namespace Renravel.Dal.Interface
{
	using System.Collections.Generic;
	using Renravel.Dal.Interface.DataCarrier;

	/// <summary>
	/// Finds model files under a directory whose extension is one of several given, limited by
	/// maxDepth.
	/// </summary>
	public interface IModelFileSystemDao
	{
        IEnumerable<FileDetailDco> FindModels(string directory, string[] modelFileExtensions, int maxDepth);
    }
}
