/*
 * Two independent switches telling a library build whether to build views and processes.
 */
namespace MiriRa.Build
{
	public class LibraryBuildOption
	{
		public bool BuildView { get; set; }

		public bool BuildProcess { get; set; }
	}
}
