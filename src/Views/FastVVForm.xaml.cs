/*
 * Code-behind for the FastVV window; an edited numeric cell is applied when its box loses focus.
 */
using System.Windows;
using System.Windows.Controls;
using BGYCommon;
using EllaNia.Models;
using EllaNia.ViewModels;
using System.Windows.Media.Animation;

namespace EllaNia.Views
{
	/// <summary>
	/// FastVVForm.xaml 的交互逻辑
	/// </summary>
	public partial class FastVVForm : WindowsBaseView
	{
		public FastVVForm() : base(null)
		{
			InitializeComponent();
		}
		private void NumericTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Looks up the selected row's filter by index in FiltersItemSource and runs
			// VisibilityChangeCmd with its ElemId.
			var viewModel = grid.DataContext as FastVVViewModel;
			var filterId = viewModel.FiltersItemSource[dg.SelectedIndex].ElemId;
			viewModel.VisibilityChangeCmd.Execute(filterId);
		}
	}
}
