// Replaces the maker's BGYCommon library (its source is not available); written from its callers in EllaNia.
// WindowsBaseView (the base window of EllaNia's views, written in code so XAML can use it as a root;
// it has no system title bar, so each window closes only through its own buttons, and it is moved by
// dragging it) and NumericTextBox (a text box taking digits only).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BGYCommon
{
	public class WindowsBaseView : Window
	{
		/// <summary>Creates the window; owner, when given, becomes its Owner.</summary>
		public WindowsBaseView(Window owner)
		{
			if (owner != null) Owner = owner;
			WindowStyle = WindowStyle.None;
		}

		/// <summary>A left-button press that no control handled drags the window.</summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			if (!e.Handled) DragMove();
		}
	}

	public class NumericTextBox : TextBox
	{
		public NumericTextBox()
		{
			DataObject.AddPastingHandler(this, OnPasting);
		}

		/// <summary>Typed text with anything but the digits 0-9 is refused.</summary>
		protected override void OnPreviewTextInput(TextCompositionEventArgs e)
		{
			if (!IsDigits(e.Text)) e.Handled = true;
			base.OnPreviewTextInput(e);
		}

		// A TextBox inserts a space without a text-input event, so the key is refused here.
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Space) e.Handled = true;
			base.OnPreviewKeyDown(e);
		}

		// Pasted text must be digits as well.
		private void OnPasting(object sender, DataObjectPastingEventArgs e)
		{
			var text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
			if (!IsDigits(text)) e.CancelCommand();
		}

		private static bool IsDigits(string text)
		{
			if (string.IsNullOrEmpty(text)) return false;
			foreach (var c in text)
			{
				if (c < '0' || c > '9') return false;
			}
			return true;
		}
	}
}
