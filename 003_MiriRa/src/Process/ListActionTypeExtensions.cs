/*
 * Tells which list actions take a whole list as their argument: AddRange, MergeRange and Replace
 * return true, and every other value returns false.
 */
using System;

using Renravel.Common;


namespace MiriRa.Process
{
	public static class ListActionTypeExtensions
	{
		public static bool RequiresListArgument(this ListActionType listActionType)
		{
			try
			{
				return (listActionType == ListActionType.AddRange) || (listActionType == ListActionType.MergeRange) || (listActionType == ListActionType.Replace);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "determining if [{0}] requires list arguments", listActionType);

				throw;
			}
		}
	}
}
