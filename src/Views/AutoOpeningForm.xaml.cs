/*
 * Window for the auto-opening command; the constructor only loads its XAML.
 */
using System.Windows;
using BGYCommon;

namespace EllaNia.Views
{
	/// <summary>
	/// AutoOpeningForm.xaml 的交互逻辑
	/// </summary>
	public partial class AutoOpeningForm : WindowsBaseView
	{
		public AutoOpeningForm() : base(null)
		{
			InitializeComponent();
			
		}
	}
}
