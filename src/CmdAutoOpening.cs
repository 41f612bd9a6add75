/*
 * Runs an interactive opening-creation loop in Revit. After a view-type check, it shows a modeless
 * AutoOpeningForm bound to an AutoOpeningViewModel. It then repeatedly asks the user to pick
 * building components or pipes, in the host model or in a linked model, according to the form's
 * current flags. Each batch of picks runs inside one TransactionGroup that is assimilated into a
 * single undo step, and the ids of created or merged openings are counted. Cancelling a pick
 * either restarts the prompt or, when the view model asks to exit, unsubscribes, saves the form
 * options and ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BGYCommon;
using EllaNia.Models;
using EllaNia.ViewModels;
using EllaNia.Views;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Document = Autodesk.Revit.DB.Document;
using Exceptions = Autodesk.Revit.Exceptions;

namespace EllaNia
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	[Journaling(JournalingMode.NoCommandData)]
	public class CmdAutoOpening : BGYIExternalCommand
	{
		/// <summary>
		/// The view model's flags are read again on every loop pass, so changes made in the open
		/// form apply to the next pick.
		/// </summary>
		private AutoOpeningViewModel viewModel;

		private AutoOpeningForm wpfWin;

		public override void MyExcute()
		{
			var uiapp = cmdRvt.UiApp;
			var uidoc = uiapp.ActiveUIDocument;
			var doc = uidoc.Document;
			var unconsideredTypes = ViewTypeJudger.IsInViewTypes(cmdRvt.View, "楼层平面、天花板平面、结构平面、立面、剖面、详图、三维视图",
				out var gotErrViewType);
			// ViewSkippingPlugin is consulted only when the view-type check reports no error; a
			// false result ends the command before any window opens.
			if (!gotErrViewType)
			{
				if (!new ViewSkippingPlugin(unconsideredTypes).Executed(
					    cmdRvt.M_CmdData)) //此处通过判断携带的命令信息中是否跳过此插件，如果跳过则直接退出程序执行
					return;
			}
			wpfWin = new AutoOpeningForm();
			viewModel = new AutoOpeningViewModel(uiapp, wpfWin);
			wpfWin.DataContext = viewModel;
			MyCommTools.SetWindowPosition(wpfWin, uidoc);
			// Show is modeless, so the form stays usable while the selection prompts below run.
			wpfWin.Show();
			// i and failedTimes are the totals for the current batch, and elemIds collects its
			// ids. They survive an ESC restart and are reset only after a report.
			var i = 0;
			var failedTimes = 0;
			var isESC = false;
			var elemIds = new List<ElementId>();
			// The loop ends only through a break in a catch block. A successful batch falls
			// through to finally, reports, and prompts again.
			while (true)
				try
				{
					if (!viewModel.OpeningInLinkDoc)
					{
						if (viewModel.IsPickComponentMode)
						{
							var filter = viewModel.GetCurrentSelFilter(false, false);
							var refer = uidoc.Selection.PickObjects(ObjectType.Element, filter, "请选择要开洞的建筑构件").ToList();
							using (var tranGroup = new TransactionGroup(doc, "一键开洞"))
							{
								// If anything throws before Assimilate, disposing the
								// still-started group rolls back every opening created in this
								// batch.
								tranGroup.Start();
								var resultIds = new List<ElementId>();
								foreach (var reference in refer)
								{
									var element = doc.GetElement(reference);
									// failedTimes is passed by ref and accumulated across the
									// whole batch; it is reported and reset in finally.
									var createdOpenList = viewModel.CreateOpeningByWall(element, uiapp, ref failedTimes);
									resultIds = createdOpenList;
									// In component mode, merging runs once per picked element and
									// covers only that element's new openings.
									if (viewModel.IsMergeOpening) resultIds = viewModel.MergeOpening(createdOpenList, uiapp);

									elemIds.AddRange(resultIds);
								}

								i = elemIds.Count;
								tranGroup.Assimilate();
							}
						}
						else
						{
							var pipeFilter = viewModel.GetCurrentSelFilter(true, false);
							var pipeRefer = uidoc.Selection.PickObjects(ObjectType.Element, pipeFilter, "请拾取管线").ToList();
							using (var tranGroup = new TransactionGroup(doc, "一键开洞"))
							{
								tranGroup.Start();
								var resultIds = new List<ElementId>();
								foreach (var reference in pipeRefer)
								{
									var pipe = doc.GetElement(reference);
									var createdOpenList = viewModel.CreateOpeningByPipe(pipe, uiapp, ref failedTimes);
									resultIds.AddRange(createdOpenList);
								}

								// In pipe mode, openings from all picked pipes are gathered first,
								// so merging can combine openings made by different pipes.
								if (viewModel.IsMergeOpening) resultIds = viewModel.MergeOpening(resultIds, uiapp);

								elemIds.AddRange(resultIds);
								i = elemIds.Count;
								tranGroup.Assimilate();
							}
						}
					}
					else
					{
						if (viewModel.IsPickComponentMode)
						{
							var filter = viewModel.GetCurrentSelFilter(false, true);
							var refer = uidoc.Selection.PickObjects(ObjectType.LinkedElement, filter, "请选择要开洞的建筑构件").ToList();
							using (var tranGroup = new TransactionGroup(doc, "一键开洞"))
							{
								tranGroup.Start();
								var resultIds = new List<ElementId>();

								foreach (var reference in refer)
								{
									// For a linked pick, ElementId is the link instance in the
									// host and LinkedElementId is the element inside the link. The
									// link's transform and document are passed along with the
									// element.
									var revitLinkInstance = doc.GetElement(reference.ElementId) as RevitLinkInstance;
									var transform = revitLinkInstance.GetTransform();
									var linkDoc = revitLinkInstance.GetLinkDocument();
									var element = linkDoc.GetElement(reference.LinkedElementId);
									var createdOpenList = viewModel.CreateOpeningByWall(element, uiapp, ref failedTimes, transform, linkDoc);
									resultIds = createdOpenList;
									if (viewModel.IsMergeOpening) resultIds = viewModel.MergeOpening(createdOpenList, uiapp);

									elemIds.AddRange(resultIds);
								}

								i = elemIds.Count;
								tranGroup.Assimilate();
							}
						}
						else
						{
							var pipeFilter = viewModel.GetCurrentSelFilter(true, true);
							var pipeRefer = uidoc.Selection.PickObjects(ObjectType.LinkedElement, pipeFilter, "请拾取管线").ToList();
							using (var tranGroup = new TransactionGroup(doc, "一键开洞"))
							{
								tranGroup.Start();
								var resultIds = new List<ElementId>();
								foreach (var reference in pipeRefer)
								{
									var revitLinkInstance = doc.GetElement(reference.ElementId) as RevitLinkInstance;
									var transform = revitLinkInstance.GetTransform();
									var linkDoc = revitLinkInstance.GetLinkDocument();
									var pipe = linkDoc.GetElement(reference.LinkedElementId);
									var createdOpenList = viewModel.CreateOpeningByPipe(pipe, uiapp, ref failedTimes, transform, linkDoc);
									resultIds.AddRange(createdOpenList);
								}

								if (viewModel.IsMergeOpening) resultIds = viewModel.MergeOpening(resultIds, uiapp);

								elemIds.AddRange(resultIds);
								i = elemIds.Count;
								tranGroup.Assimilate();
							}
						}
					}
				}
				catch (Autodesk.Revit.Exceptions.OperationCanceledException)
				{
					if (!viewModel.IsExitLoop) //判断是否按ESC后退出程序
					{
						// isESC keeps finally from reporting and resetting the counts, so ESC only
						// restarts the prompt.
						isESC = true;
					}
					else
					{
						viewModel.Unsubscribe();
						viewModel.SaveWpfOption();
						break;
					}
				}
				catch (Exception ex)
				{
					// Any other failure is shown, then ends the command after the same cleanup as a
					// requested exit.
					new Dialog("程序运行出错：" + ex.Message, "提示").ShowDialog();
					viewModel.Unsubscribe();
					viewModel.SaveWpfOption();
					break;
				}
				finally
				{
					// finally also runs after the breaks above, so a status report is printed when
					// the command ends too.
					if (!isESC)
					{
						viewModel.PrintRunStatue(i, failedTimes);
						elemIds.Clear();
						i = 0;
						failedTimes = 0;
					}
					else
					{
						isESC = false;
					}
				}
		}
	}
}
