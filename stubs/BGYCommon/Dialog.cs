// Replaces the maker's BGYCommon library (its source is not available); written from its callers in EllaNia.
// Dialog: a message box shown through Revit's TaskDialog, so it needs no WPF.
using Autodesk.Revit.UI;

namespace BGYCommon
{
	public class Dialog
	{
		private readonly string message;
		private readonly string title;

		public Dialog(string message, string title)
		{
			this.message = message;
			this.title = title;
		}

		/// <summary>Shows the message under the title and returns true once the user has closed it.</summary>
		public bool? ShowDialog()
		{
			TaskDialog.Show(title, message);
			return true;
		}
	}
}
