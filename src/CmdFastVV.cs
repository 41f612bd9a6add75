/*
 * Opens the modeless FastVVForm, bound to a FastVVViewModel, over the active view and returns
 * while the form stays open. The view-type check and ViewSkippingPlugin can end the command first.
 */
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BGYCommon;
using EllaNia.ViewModels;
using EllaNia.Views;

namespace EllaNia
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CmdFastVV : BGYIExternalCommand
	{
		FastVVViewModel _viewModel;
		FastVVForm _wpfWin= null;
		public override void MyExcute()
		{
			var uiapp = cmdRvt.UiApp;
			var uidoc = uiapp.ActiveUIDocument;
			var doc = uidoc.Document;
			var activeView = doc.ActiveView;
			var unconsideredTypes = ViewTypeJudger.IsInViewTypes(cmdRvt.View, "楼层平面、天花板平面、结构平面、立面、剖面、详图、三维视图",
				out var gotErrViewType);
			if (!gotErrViewType)
			{
				if (!new ViewSkippingPlugin(unconsideredTypes).Executed(
					    cmdRvt.M_CmdData)) //此处通过判断携带的命令信息中是否跳过此插件，如果跳过则直接退出程序执行
					return;
			}
			
			_wpfWin = new FastVVForm();
			_viewModel = new FastVVViewModel(uiapp, _wpfWin);
			_wpfWin.DataContext = _viewModel;
			// Finds the open UI view showing the active view; First throws if none matches. The
			// form's top-left corner is placed at that view window's top-left corner.
			var uiView = uidoc.GetOpenUIViews().Where(v => v.ViewId == activeView.Id).Cast<UIView>().First();

			_wpfWin.Left = uiView.GetWindowRectangle().Left;
			_wpfWin.Top = uiView.GetWindowRectangle().Top;
			_wpfWin.Show();
		}
	}
}
