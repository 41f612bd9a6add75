/*
 * Backs a WPF window that lists the filters of Revit's active view and lets the user change their
 * visibility and color overrides, or remove them from the view or from the project. The
 * constructor reads the active view's filters into FiltersItemSource, binds the commands, creates
 * an ExternalEvent for each nested handler, and hooks view activation and application key events.
 * Commands read the selection from m_WpfWin.dg, update the bound list, then put work on a handler
 * and raise its event. Revit later runs the handler, which applies the queued work in one
 * transaction and empties its queue. Escape or the window button closes the window and disposes
 * the key hook.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BGYCommon;
using BZLSDCApp;
using Gma.System.MouseKeyHook;
using EllaNia.Data;
using EllaNia.Views;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace EllaNia.ViewModels
{
    class FastVVViewModel : BindableBase
    {
        #region Member 成员

        private string _ActiveViewName;
        private List<ViewFilterData> _FiltersItemSource;
        private bool _IsContainLinkDoc;
        private bool _IsLineColorChecked;
        private bool _IsFillColorChecked;
        /// <summary>
        /// Static, so every instance shares one dialog. ChangeColorAction creates it on first use,
        /// and because it is reused it opens on the last chosen color.
        /// </summary>
        public static ColorDialog _colorDialog;
        /// <summary>
        /// Each handler below is paired with the ExternalEvent the constructor creates from it. The
        /// two delete handlers differ only in the IsDeleteFromProject flag set before raising.
        /// </summary>
        private EditViewFiltersHandler _EditFiltersHandler;
        private ExternalEvent _EditFltHandlerEvent;
        private DeleteViewFiltersHandler _DeleFiltersHandler;
        private ExternalEvent _DeleFltHandlerEvent;
        private DeleteViewFiltersHandler _DeleProjFiltersHandler;
        private ExternalEvent _DeleProjFltHandlerEvent;
        private WindowBtnCommand _WindowBtnCommand;
        private UIApplication m_UIApp;
        private Autodesk.Revit.ApplicationServices.Application m_App;
        private UIDocument m_UIDoc;
        private Document m_Doc;
        private Autodesk.Revit.DB.View m_ActiveView;
        private FastVVForm m_WpfWin;
        /// <summary>
        /// Created by Hook.AppEvents in the constructor and disposed in Unsubscribe.
        /// </summary>
        private IKeyboardMouseEvents m_GlobalHook;
        #endregion

        #region Delegate 委托
        /// <summary>
        /// Signature of the EnumChildWindows callback. The callback returns false to stop the
        /// enumeration.
        /// </summary>
        public delegate bool CallBack(IntPtr hwnd, int lParam);
        #endregion

        #region API 调用
        /// <summary>
        /// user32 imports for enumerating child windows, reading their text and class names, and
        /// sending window messages. SendMessageA is the ANSI entry point.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "EnumChildWindows")]
        public static extern bool EnumChildWindows(IntPtr hwndParent, FastVVViewModel.CallBack lpEnumFunc, IntPtr lParam);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpText, int nCount);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
        [DllImport("user32.dll", EntryPoint = "SendMessageA")]
        public static extern int SendMessage(IntPtr hwnd, uint wMsg, int wParam, int lParam);
        #endregion

        #region Properties 获取或设置属性

        public string ActiveViewName
        {
            get { return _ActiveViewName; }
            set
            {
                _ActiveViewName = value;
                // With no argument, Prism's RaisePropertyChanged takes the property name from
                // CallerMemberName, so the binding for this property is notified. The other
                // setters work the same way.
                this.RaisePropertyChanged();
            }
        }

        public List<ViewFilterData> FiltersItemSource
        {
            get { return _FiltersItemSource; }
            set
            {
                // Notifies only when a whole new list is assigned, which is why the delete actions
                // build a fresh list rather than removing items in place.
                _FiltersItemSource = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsContainLinkDoc
        {
            get { return _IsContainLinkDoc; }
            set
            {
                _IsContainLinkDoc = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsLineColorChecked
        {
            get { return _IsLineColorChecked; }
            set
            {
                _IsLineColorChecked = value;
                this.RaisePropertyChanged();
            }
        }

        public bool IsFillColorChecked
        {
            get { return _IsFillColorChecked; }
            set
            {
                _IsFillColorChecked = value;
                this.RaisePropertyChanged();
            }
        }

        public DelegateCommand SelectAll { get; set; }

        public DelegateCommand ReverseSelect { get; set; }

        public DelegateCommand DeleteFromProject { get; set; }

        public DelegateCommand DeleteFromView { get; set; }

        public DelegateCommand<object> ChangeColor { get; set; }

        public DelegateCommand<object> VisibilityChangeCmd { get; set; }

        public DelegateCommand ApplyFillColorCmd { get; set; }

        public DelegateCommand ApplyLineColorCmd { get; set; }

        public WindowBtnCommand WindowBtnCommand
        {
            get { return _WindowBtnCommand; }
            set
            {
                _WindowBtnCommand = value;
                this.RaisePropertyChanged();
            }
        }
        #endregion

        #region Constructor 构造函数
        /// <summary>
        /// Needs an active UI document, because IniData dereferences ActiveUIDocument and its
        /// ActiveView right away.
        /// </summary>
        public FastVVViewModel(UIApplication uiApp, FastVVForm wpfWin)
        {
            this.IniData(uiApp, wpfWin);
            this.IniCommands();
            this._EditFiltersHandler = new EditViewFiltersHandler();
            // Model edits must run inside a Revit API context, so they are queued through
            // ExternalEvent. Edits made before Revit runs the handler are added to its lists,
            // which it empties once applied.
            this._EditFltHandlerEvent = ExternalEvent.Create(this._EditFiltersHandler);
            this._DeleFiltersHandler = new DeleteViewFiltersHandler();
            this._DeleFltHandlerEvent = ExternalEvent.Create(this._DeleFiltersHandler);
            this._DeleProjFiltersHandler = new DeleteViewFiltersHandler();
            this._DeleProjFltHandlerEvent = ExternalEvent.Create(this._DeleProjFiltersHandler);

            // Without SDCApp.SDC_Application there is no subscription, and the window keeps
            // showing the view it opened on.
            if (SDCApp.SDC_Application != null)
            {
                //切换视图的时候，刷新
                SDCApp.SDC_Application.ViewActivated += new EventHandler<ViewActivatedEventArgs>(this.RefreshWpfWin);
            }

            // AppEvents hooks keys of this process only. KeyUp sends Escape to GlobalHookKeyUpExt.
            this.m_GlobalHook = Hook.AppEvents();
            m_GlobalHook.KeyUp += new System.Windows.Forms.KeyEventHandler(GlobalHookKeyUpExt);
        }
        #endregion

        #region Commands 命令方法

        /// <summary>
        /// 初始化UI数据
        /// </summary>
        /// <param name="uiApp"></param>
        /// <param name="wpfWin"></param>
        private void IniData(UIApplication uiApp, FastVVForm wpfWin)
        {
            this.m_UIApp = uiApp;
            this.m_App = this.m_UIApp.Application;
            this.m_UIDoc = this.m_UIApp.ActiveUIDocument;
            this.m_Doc = this.m_UIDoc.Document;
            // Kept only for building the list. The handlers look up the active view again when
            // they run.
            this.m_ActiveView = this.m_Doc.ActiveView;
            this.m_WpfWin = wpfWin;

            // A view that takes no graphic overrides (a schedule, say) has no filters to list.
            var filterIds = this.m_ActiveView.AreGraphicsOverridesAllowed() ? this.m_ActiveView.GetFilters() : new List<ElementId>(); //获取所有过滤器Id
            var filterDatas = new List<ViewFilterData>();
            foreach (var id in filterIds)
            {
                var filter = this.m_Doc.GetElement(id) as FilterElement;
                var filterGraphic = new ViewFilterData(this.m_ActiveView, filter);
                filterDatas.Add(filterGraphic);
            }
            this.ActiveViewName = this.m_ActiveView.Title;
            // Runs on every refresh after a view switch, so the checkbox options go back to line
            // on, fill off and link off each time.
            this.IsLineColorChecked = true;
            this.IsFillColorChecked = false;
            this.IsContainLinkDoc = false;
            this.FiltersItemSource = filterDatas;
        }
        /// <summary>
        /// 初始化命令
        /// </summary>
        private void IniCommands()
        {
            this.WindowBtnCommand = new WindowBtnCommand()
            {
                DoAction = new Action<int>(parameter =>
                {
                    // Closes the window first. Unsubscribe then disposes the hook, so a later
                    // Escape does nothing.
                    this.m_WpfWin.Close();
                    Unsubscribe();
                })
            };

            this.SelectAll = new DelegateCommand(this.SelectAllAction);
            this.ReverseSelect = new DelegateCommand(this.ReverseSelectAction);
            this.DeleteFromProject = new DelegateCommand(this.DeleteFromProjectAction);
            this.DeleteFromView = new DelegateCommand(this.DeleteFromViewAction);
            this.ChangeColor = new DelegateCommand<object>(this.ChangeColorAction);
            this.VisibilityChangeCmd = new DelegateCommand<object>(this.VisibilityChangeAction);
            this.ApplyFillColorCmd = new DelegateCommand(this.ApplyFillColorAction);
            this.ApplyLineColorCmd = new DelegateCommand(this.ApplyLineColorAction);
        }

        /// <summary>
        /// 应用投影线颜色动作
        /// </summary>
        private void ApplyLineColorAction()
        {
            // Sends every filter whose FilterVisible is true. For example, with three listed
            // filters of which two are visible, two entries are queued. Hidden filters keep their
            // overrides untouched.
            if (this.IsLineColorChecked)
            {
                var Ids = this.FiltersItemSource.Where(x => x.FilterVisible == true).Select(x => x.ElemId).ToList();
                this.EditViewFilterCmd(Ids);
            }
        }

        /// <summary>
        /// 应用表面填充图案颜色动作
        /// </summary>
        private void ApplyFillColorAction()
        {
            // Same path as the line action, but gated on IsFillColorChecked. Both checkbox states
            // travel with each entry, so a run may set line and fill together.
            if (this.IsFillColorChecked)
            {
                var Ids = this.FiltersItemSource.Where(x => x.FilterVisible == true).Select(x => x.ElemId).ToList();
                this.EditViewFilterCmd(Ids);
            }
        }

        /// <summary>
        /// 刷新窗口
        /// </summary>
        private void RefreshWpfWin(object sender, ViewActivatedEventArgs e)
        {
            // While the window is shown, IniData rebuilds the list from the newly active document
            // and view.
            if (this.m_WpfWin.IsVisible == true)
            {
                this.IniData(this.m_UIApp, this.m_WpfWin);
            }
            else
            {
                // Once the window is hidden, the handler detaches itself, so later view switches
                // no longer reach this instance.
                if (SDCApp.SDC_Application != null)
                {
                    SDCApp.SDC_Application.ViewActivated -= this.RefreshWpfWin;
                }
            }
        }
        /// <summary>
        /// 绘制状态改变动作
        /// </summary>
        /// <param name="id"></param>
        private void VisibilityChangeAction(object Id)
        {
            var Ids = new List<int>();
            // With two or more rows selected, the clicked row's visibility is spread to the whole
            // selection. Otherwise only the clicked filter is queued.
            if (m_WpfWin.dg?.SelectedItems.Count > 1)
            {
                Ids = this.CheckAllSelected((int)Id);
            }
            else
            {
                Ids = new List<int>() { (int)Id };
            }
            this.EditViewFilterCmd(Ids);
        }
        /// <summary>
        /// 检查数据显示是否统一
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private List<int> CheckAllSelected(int id)
        {
            var Ids = new List<int>();
            // Reads the clicked filter's current FilterVisible. For example, if it is false and
            // three rows are selected, all three are set to false and their ids queued.
            var visible = FiltersItemSource.Where(x => x.ElemId == id).First().FilterVisible;
            for (int i = 0; i < m_WpfWin.dg.Items.Count; i++)
            {
                // ContainerFromIndex returns null for rows that virtualization hasn't realized, so
                // only realized selected rows are changed.
                if (m_WpfWin.dg.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow row && row.IsSelected)
                {
                    var ViewFilterData = (ViewFilterData)row.Item;
                    ViewFilterData.FilterVisible = visible;
                    Ids.Add(ViewFilterData.ElemId);
                }
            }
            return Ids;
        }
        /// <summary>
        /// 编辑视图过滤器命令
        /// </summary>
        /// <param name="Ids"></param>
        private void EditViewFilterCmd(List<int> Ids)
        {
            //绑定需要创建的数据到实例对象上
            var dataList = new List<ExternalEventInitData>();
            foreach (var Id in Ids)
            {
                // First throws InvalidOperationException if an id is missing from
                // FiltersItemSource. Every id passed in must belong to a listed filter.
                var ViewFilterData = this.FiltersItemSource.Where(x => x.ElemId == Id).First();
                // The checkbox states are copied now, so a later change to the checkboxes does not
                // alter queued entries. Color, transparency and visibility are read from
                // ViewFilterData when the handler runs.
                var initData = new ExternalEventInitData()
                {
                    IsLineColorChecked = this.IsLineColorChecked,
                    IsFillColorChecked = this.IsFillColorChecked,
                    ViewFilterData = ViewFilterData
                };
                dataList.Add(initData);
            }
            if (this._EditFiltersHandler.initDataList == null) this._EditFiltersHandler.initDataList = dataList;
            else this._EditFiltersHandler.initDataList.AddRange(dataList);
            //另开线程执行
            this._EditFltHandlerEvent.Raise();
        }
        /// <summary>
        /// 颜色改变动作
        /// </summary>
        /// <param name="row"></param>
        private void ChangeColorAction(object Id)
        {
            if (_colorDialog == null)
            {
                _colorDialog = new ColorDialog();
                _colorDialog.FullOpen = true;
                _colorDialog.Color = System.Drawing.Color.Orange;
            }
            // A cancelled dialog leaves the filter and the queue as they were.
            if (_colorDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            var R = _colorDialog.Color.R;
            var G = _colorDialog.Color.G;
            var B = _colorDialog.Color.B;
            var color = new Autodesk.Revit.DB.Color(R, G, B);

            //获取被点击行的视图过滤器名称
            var ViewFilterData = this.FiltersItemSource.Where(x => x.ElemId == (int)Id).First();
            // White is not stored. For example, picking (255, 0, 0) stores {255, 0, 0}, but
            // picking white keeps the previous Color, and any queued edit uses that previous
            // color.
            if (_colorDialog.Color != System.Drawing.Color.White)
            {
                ViewFilterData.Color = new byte[3] { R, G, B };
            }
            // The new color is pushed at once only for line color. With only fill checked, the
            // stored color waits for ApplyFillColorCmd.
            if (IsLineColorChecked)
            {
                this.EditViewFilterCmd(new List<int>() { (int)Id });
            }
        }

        /// <summary>
        /// 从视图中删除视图过滤器
        /// </summary>
        private void DeleteFromViewAction()
        {
            var Ids = new List<ElementId>();
            // Only selected rows with a realized container are collected. Null items are skipped.
            for (int i = 0; i < m_WpfWin.dg.Items.Count; i++)
            {
                if (m_WpfWin.dg.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow row && row.IsSelected)
                {
                    var ViewFilterData = (ViewFilterData)row.Item;
                    if (ViewFilterData != null)
                    {
                        Ids.Add(new ElementId(ViewFilterData.ElemId));
                    }
                }
            }
            var RemainFiltersItemSource = new List<ViewFilterData>();
            //移除数据绑定源
            foreach (var item in this.FiltersItemSource)
            {
                // Keeps every row whose id was not collected. Assigning the new list refreshes the
                // grid before Revit applies the removal.
                if (!Ids.Contains(new ElementId(item.ElemId)))
                {
                    RemainFiltersItemSource.Add(item);
                }
            }
            this.FiltersItemSource = RemainFiltersItemSource;
            // The flag is set on every call before raising. Ids from calls made before the handler
            // runs add up in the same list.
            this._DeleFiltersHandler.IsDeleteFromProject = false;
            this._DeleFiltersHandler.needDeleFilterIds.AddRange(Ids);
            this._DeleFltHandlerEvent.Raise();
        }

        /// <summary>
        /// 从设计项目中删除视图过滤器
        /// </summary>
        private void DeleteFromProjectAction()
        {
            // Same row collection as DeleteFromViewAction, but it feeds the project-delete
            // handler, which deletes the filter elements themselves.
            var Ids = new List<ElementId>();
            for (int i = 0; i < m_WpfWin.dg.Items.Count; i++)
            {
                if (m_WpfWin.dg.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow row && row.IsSelected)
                {
                    var ViewFilterData = (ViewFilterData)row.Item;
                    if (ViewFilterData != null)
                    {
                        Ids.Add(new ElementId(ViewFilterData.ElemId));
                    }
                }
            }
            var RemainFiltersItemSource = new List<ViewFilterData>();
            //移除数据绑定源
            foreach (var item in this.FiltersItemSource)
            {
                if (!Ids.Contains(new ElementId(item.ElemId)))
                {
                    RemainFiltersItemSource.Add(item);
                }
            }
            this.FiltersItemSource = RemainFiltersItemSource;
            this._DeleProjFiltersHandler.IsDeleteFromProject = true;
            this._DeleProjFiltersHandler.needDeleFilterIds.AddRange(Ids);
            this._DeleProjFltHandlerEvent.Raise();
        }

        /// <summary>
        /// 行反选动作
        /// </summary>
        private void ReverseSelectAction()
        {
            // Flips the selection of each realized row. Rows without a container are skipped,
            // unlike in SelectAllAction, which turns virtualization off first.
            for (int i = 0; i < m_WpfWin.dg.Items.Count; i++)
            {
                if (m_WpfWin.dg.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow row)
                {
                    row.IsSelected = !row.IsSelected;
                }
            }
        }

        /// <summary>
        /// 全选动作
        /// </summary>
        private void SelectAllAction()
        {
            // Virtualization is switched off and the layout brought up to date, so that every
            // row has a container and can be selected in the loop. It stays off afterwards.
            this.m_WpfWin.dg.EnableRowVirtualization = false;
            this.m_WpfWin.dg.UpdateLayout();
            for (int i = 0; i < m_WpfWin.dg.Items.Count; i++)
            {
                if (m_WpfWin.dg.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow row)
                {
                    row.IsSelected = true;
                }
            }
        }
        #endregion

        #region KeyBoard and Mouse BG global hook 键盘鼠标全局勾子
        private void GlobalHookKeyUpExt(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Reacts on key release anywhere in the application, not only in this window, and runs
            // WindowBtnCommand with a null parameter.
            if (e.KeyValue == (int)Keys.Escape)
            {
                this.WindowBtnCommand.Execute(null);
            }
        }

        public void Unsubscribe()
        {
            // A new delegate for the same method and target compares equal to the one added, so
            // this removes the subscription made in the constructor.
            m_GlobalHook.KeyUp -= new System.Windows.Forms.KeyEventHandler(GlobalHookKeyUpExt);
            m_GlobalHook.Dispose();
        }
        #endregion

        #region 外部事件类 ExternalEvent

        /// <summary>
        /// One queued edit: the filter's row data plus the two checkbox states captured when it was
        /// queued.
        /// </summary>
        public class ExternalEventInitData
        {
            public ViewFilterData ViewFilterData;
            public bool IsLineColorChecked;
            public bool IsFillColorChecked;
        }

        public class EditViewFiltersHandler : IExternalEventHandler
        {
            public List<ExternalEventInitData> initDataList;

            public void Execute(UIApplication app)
            {
                // A null list means nothing is queued, for example when a second Raise arrives
                // after the first run has applied everything.
                if (initDataList == null)
                {
                    return;
                }
                var uiDoc = app.ActiveUIDocument;
                var doc = uiDoc.Document;
                // Edits go to the view that is active when Revit runs the handler. This may not be
                // the view the window listed if the user switched in between.
                var activeView = uiDoc.ActiveView;

                using (var trans = new Transaction(doc, "修改视图过滤器"))
                {
                    trans.Start();
                    foreach (var initData in initDataList)
                    {
                        var ViewFilterData = initData.ViewFilterData;
                        var IsLineColorChecked = initData.IsLineColorChecked;
                        var IsFillColorChecked = initData.IsFillColorChecked;

                        var R = ViewFilterData.Color[0];
                        var G = ViewFilterData.Color[1];
                        var B = ViewFilterData.Color[2];
                        var transparency = ViewFilterData.Transparency;

                        var filter = doc.GetElement(new ElementId(ViewFilterData.ElemId)) as FilterElement;

                        if (filter != null)
                        {
                            // A hidden filter is only switched off. Its existing overrides stay as
                            // they are.
                            if (ViewFilterData.FilterVisible == false)
                            {
                                activeView.SetFilterVisibility(filter.Id, false);
                            }
                            else
                            {
                                activeView.SetFilterVisibility(filter.Id, true);

                                // Starts from the filter's current overrides, so settings this
                                // code doesn't touch are kept.
                                var overrideGraphicSettings = activeView.GetFilterOverrides(filter.Id);
                                if (IsLineColorChecked)
                                {
                                    // White acts as "no color": InvalidColorValue clears the
                                    // projection line override. For example, {255, 255, 255}
                                    // clears it and {0, 128, 255} sets it.
                                    if (R == 255 && G == 255 && B == 255)
                                    {
                                        overrideGraphicSettings.SetProjectionLineColor(Autodesk.Revit.DB.Color.InvalidColorValue);
                                    }
                                    else
                                    {
                                        overrideGraphicSettings.SetProjectionLineColor(new Autodesk.Revit.DB.Color(R, G, B));
                                    }
                                }
                                // Fill is applied when fill color is checked and the color is not
                                // white. The fill uses the same RGB as the line.
                                if (IsFillColorChecked && !(R == 255 && G == 255 && B == 255))
                                {
                                    var collector = new FilteredElementCollector(doc);
                                    collector.OfClass(typeof(FillPatternElement));
                                    // First throws InvalidOperationException if the document has
                                    // no solid fill pattern. The first solid pattern found is
                                    // used.
                                    var pattern = collector.First(f => (f as FillPatternElement).GetFillPattern().IsSolidFill) as FillPatternElement;
                                    overrideGraphicSettings.SetSurfaceForegroundPatternColor(new Autodesk.Revit.DB.Color(R, G, B));
                                    overrideGraphicSettings.SetSurfaceForegroundPatternId(pattern.Id);
                                }
                                // Transparency is written for every visible filter, whichever
                                // checkboxes are set.
                                overrideGraphicSettings.SetSurfaceTransparency(transparency);
                                activeView.SetFilterOverrides(filter.Id, overrideGraphicSettings);
                            }
                        }
                    }
                    // Regenerates inside the transaction so the view shows the new overrides once
                    // the commit lands.
                    doc.Regenerate();
                    trans.Commit();
                }
                // Clears the batch so the next EditViewFilterCmd starts a new list instead of
                // reapplying these entries.
                initDataList = null;
            }

            public string GetName()
            {
                return "修改视图过滤器";
            }
        }

        public class DeleteViewFiltersHandler : IExternalEventHandler
        {
            /// <summary>
            /// Filled by the view model and emptied after each run. The list itself is never
            /// replaced.
            /// </summary>
            public List<ElementId> needDeleFilterIds = new List<ElementId>();
            public bool IsDeleteFromProject;
            /// <summary>
            /// The view model keeps one handler for each mode, so IsDeleteFromProject decides
            /// whether the listed filters are deleted from the document or only removed from the
            /// active view. The list is emptied once applied.
            /// </summary>
            public void Execute(UIApplication app)
            {
                var uiDoc = app.ActiveUIDocument;
                var doc = uiDoc.Document;
                var activeView = uiDoc.ActiveView;

                using (var trans = new Transaction(doc, "删除视图过滤器"))
                {
                    trans.Start();
                    if (IsDeleteFromProject)
                    {
                        // Deleting the filter element removes it from the project, and so from
                        // every view that used it.
                        needDeleFilterIds.ForEach(id => doc.Delete(id));
                    }
                    else
                    {
                        needDeleFilterIds.ForEach(id => activeView.RemoveFilter(id));
                    }
                    doc.Regenerate();
                    trans.Commit();
                }
                // Cleared after commit, so ids added before the next Raise are not mixed with ones
                // already applied.
                needDeleFilterIds.Clear();
            }
            public string GetName()
            {
                return "删除视图过滤器";
            }
        }
        #endregion
    }
}
