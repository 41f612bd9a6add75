/*
 * Backs a WPF settings dialog for automatic openings in a Revit model. It holds bindable flags and
 * text values for pipes, ducts, cable trays, size rounding, embedding, merging and a global
 * offset, plus two editable size tables: one of round rows and one of rectangular rows.
 * PipeOpeningType picks which table the add, copy and delete actions change. Those actions come
 * either from toolbar commands, which read the selected grid row from the window, or from events
 * raised by a row itself. Each edit assigns a fresh collection through the table property so the
 * grid rebinds, and a row's data-update event re-sorts its table by PipeDiameter.
 */
using EllaNia.Data;
using EllaNia.Views;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using BGYCommon;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace EllaNia.ViewModels
{
    /// <summary>
    /// A Prism BindableBase view model that collects values and closes the window it was given;
    /// nothing in this class writes to the Revit document.
    /// </summary>
    class AutoOpeningSettingsViewModel : BindableBase
    {

        /// <summary>
        /// Each property below stores into its backing field and raises PropertyChanged with its
        /// own name as a string literal, so renaming a property without changing the literal
        /// silently stops the binding from updating.
        /// </summary>
        bool _IsAutoOpeningSize_Pipe;
        public bool IsAutoOpeningSize_Pipe
        {
            get { return _IsAutoOpeningSize_Pipe; }
            set { _IsAutoOpeningSize_Pipe = value; RaisePropertyChanged("IsAutoOpeningSize_Pipe"); }
        }

        bool _IsSpecifyPipeDiameter;
        public bool IsSpecifyPipeDiameter
        {
            get { return _IsSpecifyPipeDiameter; }
            set { _IsSpecifyPipeDiameter = value; RaisePropertyChanged("IsSpecifyPipeDiameter"); }
        }


        List<string> _OpeningTypes;
        /// <summary>
        /// This is a plain List, so it must be replaced as a whole to notify the view; adding or
        /// removing items in place raises no change notice.
        /// </summary>
        public List<string> OpeningTypes
        {
            get { return _OpeningTypes; }
            set
            {
                _OpeningTypes = value;
                RaisePropertyChanged("OpeningTypes");

            }
        }

        string _PipeOpeningType;
        /// <summary>
        /// Drives the row actions below: they compare this text with two fixed literals, the first
        /// choosing the rectangular table and the second the round one, and they do nothing for any
        /// other value, including null.
        /// </summary>
        public string PipeOpeningType
        {
            get { return _PipeOpeningType; }
            set
            {
                _PipeOpeningType = value;
                RaisePropertyChanged("PipeOpeningType");

            }
        }

        string _PipeOpeningDiameter;
        /// <summary>
        /// Kept as the text the user typed; this class does no parsing or range check, so code that
        /// reads it must handle empty or non-numeric text.
        /// </summary>
        public string PipeOpeningDiameter
        {
            get { return _PipeOpeningDiameter; }
            set
            {
                _PipeOpeningDiameter = value;
                RaisePropertyChanged("PipeOpeningDiameter");

            }
        }


        ObservableCollection<PipeOpeningSizeSetting_Round> _RoundOpenSizeDict;
        /// <summary>
        /// Handlers for data update, add, copy and delete are attached to the rows only on the
        /// first assignment, while the field is still null. Later assignments made in this class
        /// carry either the same row objects in a new collection, which keep their handlers, or new
        /// rows that the edit method wired by hand first.
        /// </summary>
        public ObservableCollection<PipeOpeningSizeSetting_Round> RoundOpenSizeDict
        {
            get { return _RoundOpenSizeDict; }
            set
            {
                // A null field marks the first assignment. Later values are stored without
                // touching their rows' events, which keeps a reused row from being subscribed
                // twice and then firing each handler twice.
                if (_RoundOpenSizeDict == null)
                {
                    foreach (var item in value)
                    {
                        item.eventDataUpdate += RoundModel_eventDataUpdate;
                        item.eventAddRow += AddRowAction<PipeOpeningSizeSetting_Round>;
                        item.eventCopyRow += CopyRowAction<PipeOpeningSizeSetting_Round>;
                        item.eventDeleteRow += DeleteRowAction<PipeOpeningSizeSetting_Round>;
                    }
                }

                // Storing the new collection and raising the notice is what makes the grid show an
                // edit, since the edit methods never change the old collection in place.
                _RoundOpenSizeDict = value;
                RaisePropertyChanged("RoundOpenSizeDict");

            }
        }

        ObservableCollection<PipeOpeningSizeSetting_Rect> _RectOpenSizeDict;
        /// <summary>
        /// Uses the same first-assignment-only wiring as RoundOpenSizeDict, here for rectangular
        /// rows.
        /// </summary>
        public ObservableCollection<PipeOpeningSizeSetting_Rect> RectOpenSizeDict
        {
            get { return _RectOpenSizeDict; }
            set
            {
                if (_RectOpenSizeDict == null)
                {
                    foreach (var item in value)
                    {
                        item.eventDataUpdate += RectModel_eventDataUpdate;
                        item.eventAddRow += AddRowAction<PipeOpeningSizeSetting_Rect>;
                        item.eventCopyRow += CopyRowAction<PipeOpeningSizeSetting_Rect>;
                        item.eventDeleteRow += DeleteRowAction<PipeOpeningSizeSetting_Rect>;
                    }
                }

                _RectOpenSizeDict = value;
                RaisePropertyChanged("RectOpenSizeDict");

            }
        }


        /// <summary>
        /// Assigned once in InitCommand without a change notice, so bindings see them only after
        /// the constructor has returned.
        /// </summary>
        public DelegateCommand OkButtonCmd { get; set; }
        public DelegateCommand AddRowCmd { get; set; }
        public DelegateCommand CopyRowCmd { get; set; }
        public DelegateCommand DeleteRowCmd { get; set; }

        bool _IsFilterTooSmallPipe;
        public bool IsFilterTooSmallPipe
        {
            get { return _IsFilterTooSmallPipe; }
            set { _IsFilterTooSmallPipe = value; RaisePropertyChanged("IsFilterTooSmallPipe"); }
        }
        /// <summary>
        /// The threshold is stored as text for the view; no pipe filtering happens in this class.
        /// </summary>
        string _TooSmallPipeDiameter;
        public string TooSmallPipeDiameter
        {
            get { return _TooSmallPipeDiameter; }
            set { _TooSmallPipeDiameter = value; RaisePropertyChanged("TooSmallPipeDiameter"); }
        }

        bool _IsAutoOpeningSize_Duct;
        public bool IsAutoOpeningSize_Duct
        {
            get { return _IsAutoOpeningSize_Duct; }
            set { _IsAutoOpeningSize_Duct = value; RaisePropertyChanged("IsAutoOpeningSize_Duct"); }
        }
        bool _IsSpecifyDuctDiameter;
        public bool IsSpecifyDuctDiameter
        {
            get { return _IsSpecifyDuctDiameter; }
            set { _IsSpecifyDuctDiameter = value; RaisePropertyChanged("IsSpecifyDuctDiameter"); }
        }
        /// <summary>
        /// Duct and cable tray offsets and sizes below are raw text, like the pipe diameter; this
        /// class never converts or checks them.
        /// </summary>
        string _DuctOpeningSizeOffset;
        public string DuctOpeningSizeOffset
        {
            get { return _DuctOpeningSizeOffset; }
            set
            {
                _DuctOpeningSizeOffset = value;
                RaisePropertyChanged("DuctOpeningSizeOffset");

            }
        }
        string _DuctOpeningWidth;
        public string DuctOpeningWidth
        {
            get { return _DuctOpeningWidth; }
            set
            {
                _DuctOpeningWidth = value;
                RaisePropertyChanged("DuctOpeningWidth");

            }
        }
        string _DuctOpeningHeight;
        public string DuctOpeningHeight
        {
            get { return _DuctOpeningHeight; }
            set
            {
                _DuctOpeningHeight = value;
                RaisePropertyChanged("DuctOpeningHeight");

            }
        }

        bool _IsAutoOpeningSize_CableTray;
        public bool IsAutoOpeningSize_CableTray
        {
            get { return _IsAutoOpeningSize_CableTray; }
            set { _IsAutoOpeningSize_CableTray = value; RaisePropertyChanged("IsAutoOpeningSize_CableTray"); }
        }
        bool _IsSpecifyCableTrayDiameter;
        public bool IsSpecifyCableTrayDiameter
        {
            get { return _IsSpecifyCableTrayDiameter; }
            set { _IsSpecifyCableTrayDiameter = value; RaisePropertyChanged("IsSpecifyCableTrayDiameter"); }
        }
        string _CableTrayOpeningSizeOffset;
        public string CableTrayOpeningSizeOffset
        {
            get { return _CableTrayOpeningSizeOffset; }
            set
            {
                _CableTrayOpeningSizeOffset = value;
                RaisePropertyChanged("CableTrayOpeningSizeOffset");

            }
        }
        string _CableTrayOpeningWidth;
        public string CableTrayOpeningWidth
        {
            get { return _CableTrayOpeningWidth; }
            set
            {
                _CableTrayOpeningWidth = value;
                RaisePropertyChanged("CableTrayOpeningWidth");

            }
        }
        string _CableTrayOpeningHeight;
        public string CableTrayOpeningHeight
        {
            get { return _CableTrayOpeningHeight; }
            set
            {
                _CableTrayOpeningHeight = value;
                RaisePropertyChanged("CableTrayOpeningHeight");

            }
        }


        bool _IsSizeRouning;
        public bool IsSizeRouning
        {
            get { return _IsSizeRouning; }
            set { _IsSizeRouning = value; RaisePropertyChanged("IsSizeRouning"); }
        }

        /// <summary>
        /// Stored as text for the view only; no table values are rounded by this class.
        /// </summary>
        string _RoundInterval;
        public string RoundInterval
        {
            get { return _RoundInterval; }
            set { _RoundInterval = value; RaisePropertyChanged("RoundInterval"); }
        }



        /// <summary>
        /// The embed, merge, merge distance and global offset values are only stored and announced
        /// here; none of them is applied in this class.
        /// </summary>
        bool _IsEmbedOpening;
        public bool IsEmbedOpening
        {
            get { return _IsEmbedOpening; }
            set { _IsEmbedOpening = value; RaisePropertyChanged("IsEmbedOpening"); }
        }

        bool _IsMergeOpening;
        public bool IsMergeOpening
        {
            get { return _IsMergeOpening; }
            set { _IsMergeOpening = value; RaisePropertyChanged("IsMergeOpening"); }
        }
        string _MergeDistance;
        public string MergeDistance
        {
            get { return _MergeDistance; }
            set { _MergeDistance = value; RaisePropertyChanged("MergeDistance"); }
        }

        string _GlobalOffset;
        public string GlobalOffset
        {
            get { return _GlobalOffset; }
            set { _GlobalOffset = value; RaisePropertyChanged("GlobalOffset"); }
        }

        /// <summary>
        /// Command for the window's own close button; InitCommand sets it to close the window with
        /// DialogResult false.
        /// </summary>
        WindowBtnCommand _WindowBtnCommand;

        public WindowBtnCommand WindowBtnCommand
        {
            get { return _WindowBtnCommand; }
            set { _WindowBtnCommand = value; RaisePropertyChanged("WindowBtnCommand"); }
        }

        /// <summary>
        /// Revit handles captured once in InitData from the application passed to the constructor;
        /// they are not refreshed if the active document or view changes while the window is open.
        /// </summary>
        UIApplication m_UIApp;
        Autodesk.Revit.ApplicationServices.Application m_App;
        UIDocument m_UIDoc;
        Autodesk.Revit.DB.Document m_Doc;
        View m_ActiveView;

        /// <summary>
        /// The window that owns this view model: the toolbar row actions read the selected row from
        /// its two grids, and the close actions set its DialogResult.
        /// </summary>
        AutoOpeningSettingsForm m_WpfWin;

        /// <summary>
        /// InitData stores the Revit handles and the window, then InitCommand builds the commands
        /// the window binds to.
        /// </summary>
        public AutoOpeningSettingsViewModel(UIApplication uiApp, AutoOpeningSettingsForm wpfWin)
        {
            InitData(uiApp, wpfWin);
            InitCommand();
        }

        /// <summary>
        /// Toolbar commands map to the parameterless row actions, which work from the grid
        /// selection; the rows themselves call the generic overloads through their events.
        /// </summary>
        private void InitCommand()
        {
            OkButtonCmd = new DelegateCommand(OkButtonAction);
            AddRowCmd = new DelegateCommand(AddRowAction);
            CopyRowCmd = new DelegateCommand(CopyRowAction);
            DeleteRowCmd = new DelegateCommand(DeleteRowAction);

            // Closes with DialogResult false, so ShowDialog returns false to the code that opened
            // the window, unlike OkButtonAction.
            WindowBtnCommand = new WindowBtnCommand()
            {
                DoAction = parameter =>
                {
                    m_WpfWin.DialogResult = false;
                    m_WpfWin.Close();
                }
            };
        }

        /// <summary>
        /// Removes the row selected in the grid of the active table. A table is never reduced below
        /// one row: with one row left the user gets a dialog and nothing is removed. With no
        /// selection the index is -1 and nothing changes.
        /// </summary>
        private void DeleteRowAction()
        {
            if (PipeOpeningType == "矩形洞口")
            {
                // Checked before the selection, so even a valid selection of the last row is
                // refused. An empty table has Count 0, passes this check and then finds no
                // selection in range.
                if (RectOpenSizeDict.Count == 1)
                {
                    var dg = new BGYCommon.Dialog("至少保留一行。", "提示");
                    dg.ShowDialog();
                    return;
                }

                // The grid's SelectedIndex is used directly as an index into the table, which
                // relies on the grid listing rows in collection order.
                int selectedIndex = m_WpfWin.dg_RectOpenSettings.SelectedIndex;

                // Guards against -1 when no row is selected and against an index past the end of
                // the table.
                if (selectedIndex >= 0 && selectedIndex < RectOpenSizeDict.Count)
                {
                    // The removal is made on a copy so that the assignment below goes through the
                    // setter and raises the change notice for the whole collection.
                    ObservableCollection<PipeOpeningSizeSetting_Rect> dictNew = new ObservableCollection<PipeOpeningSizeSetting_Rect>();
                    dictNew.AddRange(RectOpenSizeDict);

                    // Removes the object found at the selected index; the remaining rows are the
                    // same objects and keep their event handlers.
                    dictNew.Remove(RectOpenSizeDict[selectedIndex]);

                    RectOpenSizeDict = dictNew;
                }
            }
            else if (PipeOpeningType == "圆形洞口")
            {
                // The round table follows the same one-row minimum, checked before the round
                // grid's selection is read.
                if (RoundOpenSizeDict.Count == 1)
                {
                    var dg = new BGYCommon.Dialog("至少保留一行。", "提示");
                    dg.ShowDialog();
                    return;
                }

                int selectedIndex = m_WpfWin.dg_RoundOpenSettings.SelectedIndex;


                if (selectedIndex >= 0 && selectedIndex < RoundOpenSizeDict.Count)
                {
                    ObservableCollection<PipeOpeningSizeSetting_Round> dictNew = new ObservableCollection<PipeOpeningSizeSetting_Round>();
                    dictNew.AddRange(RoundOpenSizeDict);


                    dictNew.Remove(RoundOpenSizeDict[selectedIndex]);




                    // Assigning the trimmed copy goes through the setter; because the field is not
                    // null, the kept rows are not wired a second time.
                    RoundOpenSizeDict = dictNew;
                }
            }



        }

        /// <summary>
        /// Row-initiated delete: the row that raised its delete event is passed in, so its position
        /// comes from IndexOf rather than from the grid selection. The branch is still chosen by
        /// PipeOpeningType, not by T.
        /// </summary>
        private void DeleteRowAction<T>(T pipeOpeningSizeSetting)
        {
            if (PipeOpeningType == "矩形洞口")
            {
                if (RectOpenSizeDict.Count == 1)
                {
                    var dg = new BGYCommon.Dialog("至少保留一行。", "提示");
                    dg.ShowDialog();
                    return;
                }

                // If a round row raises this while the rectangular type is active, the cast gives
                // null, IndexOf finds no row and the range check skips the delete.
                int selectedIndex = RectOpenSizeDict.IndexOf(pipeOpeningSizeSetting as PipeOpeningSizeSetting_Rect);

                if (selectedIndex >= 0 && selectedIndex < RectOpenSizeDict.Count)
                {
                    ObservableCollection<PipeOpeningSizeSetting_Rect> dictNew = new ObservableCollection<PipeOpeningSizeSetting_Rect>();
                    dictNew.AddRange(RectOpenSizeDict);

                    dictNew.Remove(RectOpenSizeDict[selectedIndex]);

                    RectOpenSizeDict = dictNew;
                }
            }
            else if (PipeOpeningType == "圆形洞口")
            {
                if (RoundOpenSizeDict.Count == 1)
                {
                    var dg = new BGYCommon.Dialog("至少保留一行。", "提示");
                    dg.ShowDialog();
                    return;
                }

                // The same cast rule applies: a rectangular row raising the event under the round
                // type is not found, and nothing is removed.
                int selectedIndex = RoundOpenSizeDict.IndexOf(pipeOpeningSizeSetting as PipeOpeningSizeSetting_Round);


                if (selectedIndex >= 0 && selectedIndex < RoundOpenSizeDict.Count)
                {
                    ObservableCollection<PipeOpeningSizeSetting_Round> dictNew = new ObservableCollection<PipeOpeningSizeSetting_Round>();
                    dictNew.AddRange(RoundOpenSizeDict);


                    dictNew.Remove(RoundOpenSizeDict[selectedIndex]);




                    RoundOpenSizeDict = dictNew;
                }
            }


        }

        /// <summary>
        /// Duplicates the grid-selected row of the active table as a new object with the same
        /// values, then re-sorts the table by PipeDiameter. Nothing happens without a selection.
        /// </summary>
        private void CopyRowAction()
        {
            if (PipeOpeningType == "矩形洞口")
            {


                int selectedIndex = m_WpfWin.dg_RectOpenSettings.SelectedIndex;

                if (selectedIndex >= 0 && selectedIndex < RectOpenSizeDict.Count)
                {
                    // A List is enough here because the sorted result is wrapped in a new
                    // ObservableCollection below.
                    List<PipeOpeningSizeSetting_Rect> dictNew = new List<PipeOpeningSizeSetting_Rect>();
                    dictNew.AddRange(RectOpenSizeDict);

                    var srcModel = RectOpenSizeDict[selectedIndex];

                    // A new row is built from the source values instead of reusing the object, so
                    // the two rows can be edited independently.
                    PipeOpeningSizeSetting_Rect pipeOpeningSizeSetting_Rect = new PipeOpeningSizeSetting_Rect(srcModel.PipeDiameter, srcModel.OpeningWidth, srcModel.OpeningHeight);
                    // New rows must be wired here because the setter wires rows only on the first
                    // assignment.
                    pipeOpeningSizeSetting_Rect.eventDataUpdate += RectModel_eventDataUpdate;
                    pipeOpeningSizeSetting_Rect.eventAddRow += AddRowAction<PipeOpeningSizeSetting_Rect>;
                    pipeOpeningSizeSetting_Rect.eventCopyRow += CopyRowAction<PipeOpeningSizeSetting_Rect>;
                    pipeOpeningSizeSetting_Rect.eventDeleteRow += DeleteRowAction<PipeOpeningSizeSetting_Rect>;

                    dictNew.Add(pipeOpeningSizeSetting_Rect);

                    // OrderBy keeps equal keys in their earlier order, and the copy was appended
                    // last. Copying the 100 row in 50, 100, 150 therefore gives 50, 100, 100, 150,
                    // with the copy after its source.
                    RectOpenSizeDict = new ObservableCollection<PipeOpeningSizeSetting_Rect>(dictNew.OrderBy(x => x.PipeDiameter).ToList());

                }


            }
            else if (PipeOpeningType == "圆形洞口")
            {
                int selectedIndex = m_WpfWin.dg_RoundOpenSettings.SelectedIndex;

                if (selectedIndex >= 0 && selectedIndex < RoundOpenSizeDict.Count)
                {
                    List<PipeOpeningSizeSetting_Round> dictNew = new List<PipeOpeningSizeSetting_Round>();
                    dictNew.AddRange(RoundOpenSizeDict);

                    var srcModel = RoundOpenSizeDict[selectedIndex];


                    // Round rows carry only the pipe and opening diameters, so the copy takes
                    // those two values.
                    PipeOpeningSizeSetting_Round pipeOpeningSizeSetting_Round = new PipeOpeningSizeSetting_Round(srcModel.PipeDiameter, srcModel.OpeningDiameter);
                    pipeOpeningSizeSetting_Round.eventDataUpdate += RoundModel_eventDataUpdate;
                    pipeOpeningSizeSetting_Round.eventAddRow += AddRowAction<PipeOpeningSizeSetting_Round>;
                    pipeOpeningSizeSetting_Round.eventCopyRow += CopyRowAction<PipeOpeningSizeSetting_Round>;
                    pipeOpeningSizeSetting_Round.eventDeleteRow += DeleteRowAction<PipeOpeningSizeSetting_Round>;

                    dictNew.Add(pipeOpeningSizeSetting_Round);

                    // This is sorted in the same way as the rectangular copy, so a duplicated
                    // round row lands after the rows with an equal PipeDiameter.
                    RoundOpenSizeDict = new ObservableCollection<PipeOpeningSizeSetting_Round>(dictNew.OrderBy(x => x.PipeDiameter).ToList());
                }


            }
        }
        /// <summary>
        /// Row-initiated copy: the source row comes from the event argument through IndexOf.
        /// Everything else, including the handler wiring and the sort, matches CopyRowAction.
        /// </summary>
        private void CopyRowAction<T>(T pipeOpeningSizeSetting)
        {
            if (PipeOpeningType == "矩形洞口")
            {


                int selectedIndex = RectOpenSizeDict.IndexOf(pipeOpeningSizeSetting as PipeOpeningSizeSetting_Rect);

                if (selectedIndex >= 0 && selectedIndex < RectOpenSizeDict.Count)
                {
                    List<PipeOpeningSizeSetting_Rect> dictNew = new List<PipeOpeningSizeSetting_Rect>();
                    dictNew.AddRange(RectOpenSizeDict);

                    var srcModel = RectOpenSizeDict[selectedIndex];

                    PipeOpeningSizeSetting_Rect pipeOpeningSizeSetting_Rect = new PipeOpeningSizeSetting_Rect(srcModel.PipeDiameter, srcModel.OpeningWidth, srcModel.OpeningHeight);
                    pipeOpeningSizeSetting_Rect.eventDataUpdate += RectModel_eventDataUpdate;
                    pipeOpeningSizeSetting_Rect.eventAddRow += AddRowAction<PipeOpeningSizeSetting_Rect>;
                    pipeOpeningSizeSetting_Rect.eventCopyRow += CopyRowAction<PipeOpeningSizeSetting_Rect>;
                    pipeOpeningSizeSetting_Rect.eventDeleteRow += DeleteRowAction<PipeOpeningSizeSetting_Rect>;

                    dictNew.Add(pipeOpeningSizeSetting_Rect);

                    RectOpenSizeDict = new ObservableCollection<PipeOpeningSizeSetting_Rect>(dictNew.OrderBy(x => x.PipeDiameter).ToList());
                }


            }
            else if (PipeOpeningType == "圆形洞口")
            {
                // A row of the other shape, or a null cast result, gives an index of -1, and
                // nothing is copied.
                int selectedIndex = RoundOpenSizeDict.IndexOf(pipeOpeningSizeSetting as PipeOpeningSizeSetting_Round);

                if (selectedIndex >= 0 && selectedIndex < RoundOpenSizeDict.Count)
                {
                    List<PipeOpeningSizeSetting_Round> dictNew = new List<PipeOpeningSizeSetting_Round>();
                    dictNew.AddRange(RoundOpenSizeDict);

                    var srcModel = RoundOpenSizeDict[selectedIndex];


                    PipeOpeningSizeSetting_Round pipeOpeningSizeSetting_Round = new PipeOpeningSizeSetting_Round(srcModel.PipeDiameter, srcModel.OpeningDiameter);
                    pipeOpeningSizeSetting_Round.eventDataUpdate += RoundModel_eventDataUpdate;
                    pipeOpeningSizeSetting_Round.eventAddRow += AddRowAction<PipeOpeningSizeSetting_Round>;
                    pipeOpeningSizeSetting_Round.eventCopyRow += CopyRowAction<PipeOpeningSizeSetting_Round>;
                    pipeOpeningSizeSetting_Round.eventDeleteRow += DeleteRowAction<PipeOpeningSizeSetting_Round>;

                    dictNew.Add(pipeOpeningSizeSetting_Round);

                    RoundOpenSizeDict = new ObservableCollection<PipeOpeningSizeSetting_Round>(dictNew.OrderBy(x => x.PipeDiameter).ToList());
                }


            }
        }

        /// <summary>
        /// Appends a duplicate of the last row of the active table. The result is not re-sorted,
        /// unlike a copy, so the new row stays at the end until the next data-update re-sort.
        /// </summary>
        private void AddRowAction()
        {

            if (PipeOpeningType == "矩形洞口")
            {
                // Index of the last row, or -1 for an empty table, which takes the fallback
                // branch. With 3 rows this is 2, so row 2's values are duplicated.
                int selectedIndex = RectOpenSizeDict.Count - 1;

                if (selectedIndex >= 0)
                {
                    ObservableCollection<PipeOpeningSizeSetting_Rect> dictNew = new ObservableCollection<PipeOpeningSizeSetting_Rect>();
                    dictNew.AddRange(RectOpenSizeDict);

                    var srcModel = RectOpenSizeDict[selectedIndex];

                    // The new row copies the last row's pipe diameter, width and height; in a
                    // sorted table that is the entry with the largest diameter.
                    PipeOpeningSizeSetting_Rect pipeOpeningSizeSetting_Rect = new PipeOpeningSizeSetting_Rect(srcModel.PipeDiameter, srcModel.OpeningWidth, srcModel.OpeningHeight);
                    pipeOpeningSizeSetting_Rect.eventDataUpdate += RectModel_eventDataUpdate;
                    pipeOpeningSizeSetting_Rect.eventAddRow += AddRowAction<PipeOpeningSizeSetting_Rect>;
                    pipeOpeningSizeSetting_Rect.eventCopyRow += CopyRowAction<PipeOpeningSizeSetting_Rect>;
                    pipeOpeningSizeSetting_Rect.eventDeleteRow += DeleteRowAction<PipeOpeningSizeSetting_Rect>;

                    dictNew.Add(pipeOpeningSizeSetting_Rect);


                    // The new collection is assigned without sorting. If the table was sorted,
                    // appending a copy of its last row keeps it sorted.
                    RectOpenSizeDict = dictNew;
                }
                else
                {
                    // This all-zero row is the fallback for an empty table. The field is cleared
                    // first so that the setter wires the row's handlers.
                    _RectOpenSizeDict = null;
                    RectOpenSizeDict = new ObservableCollection<PipeOpeningSizeSetting_Rect>
                {
                     new PipeOpeningSizeSetting_Rect(0,0,0)
                };
                }

            }
            else if (PipeOpeningType == "圆形洞口")
            {
                // An empty round table gives -1 here and falls through to the single (0,0) row
                // below.
                int selectedIndex = RoundOpenSizeDict.Count - 1;

                if (selectedIndex >= 0)
                {
                    ObservableCollection<PipeOpeningSizeSetting_Round> dictNew = new ObservableCollection<PipeOpeningSizeSetting_Round>();
                    dictNew.AddRange(RoundOpenSizeDict);

                    var srcModel = RoundOpenSizeDict[selectedIndex];

                    PipeOpeningSizeSetting_Round pipeOpeningSizeSetting_Round = new PipeOpeningSizeSetting_Round(srcModel.PipeDiameter, srcModel.OpeningDiameter);
                    pipeOpeningSizeSetting_Round.eventDataUpdate += RoundModel_eventDataUpdate;
                    pipeOpeningSizeSetting_Round.eventAddRow += AddRowAction<PipeOpeningSizeSetting_Round>;
                    pipeOpeningSizeSetting_Round.eventCopyRow += CopyRowAction<PipeOpeningSizeSetting_Round>;
                    pipeOpeningSizeSetting_Round.eventDeleteRow += DeleteRowAction<PipeOpeningSizeSetting_Round>;

                    dictNew.Add(pipeOpeningSizeSetting_Round);

                    // Only the new row was wired by hand; the existing rows keep their handlers,
                    // because the setter skips wiring once the field is set.
                    RoundOpenSizeDict = dictNew;
                }
                else
                {
                    // Round counterpart of the rectangular fallback: a single (0,0) row becomes
                    // the whole table, and clearing the field serves the same purpose.
                    _RoundOpenSizeDict = null;
                    RoundOpenSizeDict = new ObservableCollection<PipeOpeningSizeSetting_Round>
                {
                     new PipeOpeningSizeSetting_Round(0,0)
                };
                }
            }





        }
        /// <summary>
        /// Row-initiated add. The argument p is not read, so whichever row raises the event, the
        /// new row duplicates the last row of the active table.
        /// </summary>
        private void AddRowAction<T>(T p)
        {

            if (PipeOpeningType == "矩形洞口")
            {
                int selectedIndex = RectOpenSizeDict.Count - 1;

                if (selectedIndex >= 0)
                {
                    ObservableCollection<PipeOpeningSizeSetting_Rect> dictNew = new ObservableCollection<PipeOpeningSizeSetting_Rect>();
                    dictNew.AddRange(RectOpenSizeDict);

                    var srcModel = RectOpenSizeDict[selectedIndex];

                    PipeOpeningSizeSetting_Rect pipeOpeningSizeSetting_Rect = new PipeOpeningSizeSetting_Rect(srcModel.PipeDiameter, srcModel.OpeningWidth, srcModel.OpeningHeight);
                    pipeOpeningSizeSetting_Rect.eventDataUpdate += RectModel_eventDataUpdate;
                    pipeOpeningSizeSetting_Rect.eventAddRow += AddRowAction<PipeOpeningSizeSetting_Rect>;
                    pipeOpeningSizeSetting_Rect.eventCopyRow += CopyRowAction<PipeOpeningSizeSetting_Rect>;
                    pipeOpeningSizeSetting_Rect.eventDeleteRow += DeleteRowAction<PipeOpeningSizeSetting_Rect>;

                    dictNew.Add(pipeOpeningSizeSetting_Rect);


                    RectOpenSizeDict = dictNew;
                }
                else
                {
                    RectOpenSizeDict = new ObservableCollection<PipeOpeningSizeSetting_Rect>
                {
                     new PipeOpeningSizeSetting_Rect(0,0,0)
                };
                }

            }
            else if (PipeOpeningType == "圆形洞口")
            {
                int selectedIndex = RoundOpenSizeDict.Count - 1;

                if (selectedIndex >= 0)
                {
                    ObservableCollection<PipeOpeningSizeSetting_Round> dictNew = new ObservableCollection<PipeOpeningSizeSetting_Round>();
                    dictNew.AddRange(RoundOpenSizeDict);

                    var srcModel = RoundOpenSizeDict[selectedIndex];

                    PipeOpeningSizeSetting_Round pipeOpeningSizeSetting_Round = new PipeOpeningSizeSetting_Round(srcModel.PipeDiameter, srcModel.OpeningDiameter);
                    pipeOpeningSizeSetting_Round.eventDataUpdate += RoundModel_eventDataUpdate;
                    pipeOpeningSizeSetting_Round.eventAddRow += AddRowAction<PipeOpeningSizeSetting_Round>;
                    pipeOpeningSizeSetting_Round.eventCopyRow += CopyRowAction<PipeOpeningSizeSetting_Round>;
                    pipeOpeningSizeSetting_Round.eventDeleteRow += DeleteRowAction<PipeOpeningSizeSetting_Round>;

                    dictNew.Add(pipeOpeningSizeSetting_Round);

                    RoundOpenSizeDict = dictNew;
                }
                else
                {
                    RoundOpenSizeDict = new ObservableCollection<PipeOpeningSizeSetting_Round>
                {
                     new PipeOpeningSizeSetting_Round(0,0)
                };
                }
            }





        }

        /// <summary>
        /// Needs an open document, because ActiveUIDocument and its Document are dereferenced
        /// directly. The active view is read once here and kept.
        /// </summary>
        private void InitData(UIApplication uiApp, AutoOpeningSettingsForm wpfWin)
        {
            m_UIApp = uiApp;
            m_App = uiApp.Application;
            m_UIDoc = uiApp.ActiveUIDocument;
            m_Doc = m_UIDoc.Document;
            m_ActiveView = m_Doc.ActiveView;
            m_WpfWin = wpfWin;




        }

        /// <summary>
        /// Closing with DialogResult true is what tells the code that showed the dialog that OK was
        /// pressed rather than the window button; this method itself saves nothing.
        /// </summary>
        private void OkButtonAction()
        {

            m_WpfWin.DialogResult = true;
            m_WpfWin.Close();


        }

        /// <summary>
        /// Rebuilds the rectangular table sorted by PipeDiameter whenever a row reports a data
        /// change. The argument is not needed because the whole table is sorted. The rows are the
        /// same objects, so their handlers stay attached and the setter does not wire them again.
        /// </summary>
        private void RectModel_eventDataUpdate(PipeOpeningSizeSetting_Rect obj)
        {
            RectOpenSizeDict = new ObservableCollection<PipeOpeningSizeSetting_Rect>(RectOpenSizeDict.OrderBy(x => x.PipeDiameter).ToList());
        }
        /// <summary>
        /// Round counterpart of the re-sort, keyed by the same PipeDiameter, and fired by any round
        /// row's data-update event.
        /// </summary>
        private void RoundModel_eventDataUpdate(PipeOpeningSizeSetting_Round obj)
        {
            RoundOpenSizeDict = new ObservableCollection<PipeOpeningSizeSetting_Round>(RoundOpenSizeDict.OrderBy(x => x.PipeDiameter).ToList());
        }
    }
}
