// Replaces the maker's BGYCommon library (its source is not available); written from its callers in EllaNia.
// MyCommTools (family loading, window placement) and Comm (sending Esc to a window).
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BGYCommon
{
	public static class MyCommTools
	{
		/// <summary>
		/// The family of that name in the active document. When the document has none, the family is
		/// loaded from "&lt;name&gt;.rfa" in the Families folder beside the add-in. Null when neither
		/// gives it. Loading changes the document, so this runs inside the caller's transaction.
		/// </summary>
		public static Family LoadFamily_BZL(UIApplication uiApp, string name)
		{
			var doc = uiApp.ActiveUIDocument.Document;
			var loaded = new FilteredElementCollector(doc)
				.OfClass(typeof(Family))
				.Cast<Family>()
				.FirstOrDefault(f => f.Name == name);
			if (loaded != null) return loaded;

			var addinDirectory = Path.GetDirectoryName(typeof(MyCommTools).Assembly.Location);
			if (string.IsNullOrEmpty(addinDirectory)) return null;
			var path = Path.Combine(addinDirectory, "Families", name + ".rfa");
			if (!File.Exists(path)) return null;

			Family family;
			if (!doc.LoadFamily(path, out family)) return null;
			return family;
		}

		/// <summary>
		/// Puts the window's top-left corner at the top-left corner of the active view's window.
		/// The window stays where it is when the active view has no open window.
		/// </summary>
		public static void SetWindowPosition(Window win, UIDocument uidoc)
		{
			var activeView = uidoc.ActiveView;
			var uiView = uidoc.GetOpenUIViews().FirstOrDefault(v => v.ViewId == activeView.Id);
			if (uiView == null) return;
			var rectangle = uiView.GetWindowRectangle();
			win.Left = rectangle.Left;
			win.Top = rectangle.Top;
		}
	}

	public static class Comm
	{
		private const uint WM_KEYDOWN = 0x0100;
		private const uint WM_KEYUP = 0x0101;
		private const int VK_ESCAPE = 0x1B;

		[DllImport("user32.dll")]
		private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

		/// <summary>Posts an Esc key press (down, then up) to the window.</summary>
		public static void SendEsc(IntPtr hwnd)
		{
			PostMessage(hwnd, WM_KEYDOWN, new IntPtr(VK_ESCAPE), IntPtr.Zero);
			PostMessage(hwnd, WM_KEYUP, new IntPtr(VK_ESCAPE), IntPtr.Zero);
		}
	}
}
