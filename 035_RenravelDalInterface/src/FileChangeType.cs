/*
 * Lists file events, from lock states and release through change, creation, deletion, rename and
 * rewrite.
 */
namespace Renravel.Dal.Interface
{
	public enum FileChangeType
	{
		LockEdit,
		LockAdd,
		LockDelete,
		Release,
		Changed,
		Created,
		Deleted,
		FileNotFound,
		Renamed,
		Rewrite,
	}
}
