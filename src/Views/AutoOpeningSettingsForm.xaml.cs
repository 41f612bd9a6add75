/*
 * Code-behind for the opening settings window. It declares routed commands for adding, copying and
 * deleting rows and enables them for control sources. When the opening-type combo box closes, it
 * switches between the round-opening and rectangular-opening grids.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BGYCommon;

namespace EllaNia.Views
{
	/// <summary>
	/// AutoOpeningSettingsForm.xaml 的交互逻辑
	/// </summary>
	public partial class AutoOpeningSettingsForm : WindowsBaseView
	{
		public static RoutedCommand CustomRoutedCommandAddNewRow = new RoutedCommand();
		public static RoutedCommand CustomRoutedCommandCopyRow = new RoutedCommand();
		public static RoutedCommand CustomRoutedCommandDeleteRow = new RoutedCommand();


		public AutoOpeningSettingsForm() : base(null)
		{
			InitializeComponent();
			

		}

		private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// The commands are enabled only when they are raised from a WPF Control.
			if (e.Source is Control) e.CanExecute = true;
			else e.CanExecute = false;
		}

		public void ComboBox_DropDownClosed(object sender, EventArgs e)
		{
			// Only the two listed type names change the grids; any other selection leaves
			// visibility as it was. Hidden keeps the hidden grid's layout space.
			var openingType = Combo_OpeningType.SelectedItem.ToString();
			if (openingType == "圆形洞口")
			{
				dg_RoundOpenSettings.Visibility = System.Windows.Visibility.Visible;
				dg_RectOpenSettings.Visibility = System.Windows.Visibility.Hidden;
			}
			else if (openingType == "矩形洞口")
			{
				dg_RectOpenSettings.Visibility = System.Windows.Visibility.Visible;
				dg_RoundOpenSettings.Visibility = System.Windows.Visibility.Hidden;
			}
		}
	}
}
