/*
 * Holds a single settable name string, supplied when the object is constructed.
 */
using MiriRa.View;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ViewElementEditor
{
	public class DisplayFieldEditorType
	{
		public DisplayFieldEditorType (string name)
		{
			Name = name;
		}

		public string Name
		{
			get;
			set;
		}
	}
}
