using System.Runtime.InteropServices;

namespace EvneVex.BundleApplicationFramework
{
    static partial class TaskbarProgress
    {
        /// <summary>
        /// The shell's TaskbarList coclass (CLSID_TaskbarList); created as ITaskbarList3.
        /// </summary>
        [ComImport]
        [Guid("56fdf344-fd6d-11d0-958a-006097c9a090")]
        [ClassInterface(ClassInterfaceType.None)]
        private class TaskbarList
        {
        }
    }
}
