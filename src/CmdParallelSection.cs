/*
 * Creates a section view along one picked pipe and makes it the active view. The pipe's end points
 * are ordered and measured to size a section box. The box reaches 1 m past each end, 3 m above the
 * higher end and 5 m below the lower one. GetTransformByLineDir orients the box with X along the
 * pipe's plan direction and Y up. GetPlanViewRange is a separate helper that turns a plan view's
 * range planes into absolute elevations.
 */
using System;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BGYCommon;
using EllaNia.Models;
using EllaNia.Models.FilterOfPipeline;
using Document = Autodesk.Revit.DB.Document;

namespace EllaNia
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class CmdParallelSection : BGYIExternalCommand
	{
		public override void MyExcute()
		{
			var uiapp = cmdRvt.UiApp;
			var uidoc = uiapp.ActiveUIDocument;
			var doc = uidoc.Document;
			var unconsideredTypes = ViewTypeJudger.IsInViewTypes(cmdRvt.View, "楼层平面、天花板平面、结构平面、立面、剖面、详图、三维视图",
				out var gotErrViewType);
			if (!gotErrViewType)
			{
				if (!new ViewSkippingPlugin(unconsideredTypes).Executed(
					    cmdRvt.M_CmdData)) //此处通过判断携带的命令信息中是否跳过此插件，如果跳过则直接退出程序执行
					return;
			}
			// The outer catch swallows every exception, so cancelling the pick with ESC ends the
			// command silently.
			try
			{
				var pipeFilter = new PipelineSelectionFilter(true);
				var pipeReference = uidoc.Selection.PickObject(ObjectType.Element, pipeFilter, "请拾取管线");
				var lc = doc.GetElement(pipeReference).Location as LocationCurve;
				var curve = lc.Curve;
				var start = curve.GetEndPoint(0);
				var end = curve.GetEndPoint(1);

				if (end.Y < start.Y)
				{
					//保证管线的y坐标都是越来越大
					var temp = start;
					start = end;
					end = temp;
				}

				var tubeDir = (end - start).Normalize();
				var tolerance = 0.01;
				// A vertical pipe has no plan direction for the cross product in
				// GetTransformByLineDir, so -X is used instead and the box's depth axis then lies
				// along Y.
				if (tubeDir.Normalize().IsParallelTo(XYZ.BasisZ, tolerance)) tubeDir = new XYZ(-1, 0, 0);

				var maxPipeZ = start.Z > end.Z ? start : end;
				var minPipeZ = start.Equals(maxPipeZ) ? end : start;

				// Vertical extent is 9.8425 ft (3 m) above the higher end point and 16.4042 ft (5
				// m) below the lower one.
				var upperBound = maxPipeZ.Z + 9.84251968503937;
				var lowerBound = minPipeZ.Z - 16.404199475065617;

				var mp = new XYZ((start.X + end.X) / 2, (start.Y + end.Y) / 2, (start.Z + end.Z) / 2);
				// Box X runs along the pipe from the midpoint: a 20 ft pipe gives leftWidth -13.28
				// and rightWidth 13.28, which is half the length plus 1 m on each side.
				var leftWidth = -end.DistanceTo(mp) - 3.2808398950131235;

				var rightWidth = start.DistanceTo(mp) + 3.2808398950131235;

				var highHeight = upperBound - lowerBound;


				// Box Y spans 0 to the full height, and box Z, the depth across the pipe, spans -1
				// m to 2 m.
				var min = new XYZ(leftWidth, 0, -3.2808398950131235);
				var max = new XYZ(rightWidth, highHeight, 6.561679790026247);
				// min1 and max1 make every coordinate of Min lower than the matching coordinate of
				// Max, whatever the signs above.
				var min1 = new XYZ(Math.Min(min.X, max.X), Math.Min(min.Y, max.Y), Math.Min(min.Z, max.Z));
				var max1 = new XYZ(Math.Max(min.X, max.X), Math.Max(min.Y, max.Y), Math.Max(min.Z, max.Z));
				var tf = Transform.Identity;
				// The origin sits at the pipe's plan midpoint at lowerBound, so box Y from 0 to
				// highHeight maps to lowerBound through upperBound.
				var center = new XYZ(mp.X, mp.Y, lowerBound);
				// The X order of the end points only selects the dirType string handed to
				// GetTransformByLineDir.
				if (end.X - start.X > 0.00001)
				{
					tf = GetTransformByLineDir(tubeDir, center, "反方向");
				}
				else
				{
					tf = GetTransformByLineDir(tubeDir, center, "顺方向");
				}

				using (var tran = new Transaction(doc, "创建剖面"))
				{
					tran.Start();
					try
					{
						var boundingBoxXyz = new BoundingBoxXYZ();
						boundingBoxXyz.Transform = tf;
						boundingBoxXyz.Max = max1;
						boundingBoxXyz.Min = min1;
						boundingBoxXyz.Enabled = true;
						var collector = new FilteredElementCollector(doc);
						ViewFamilyType vt = null;
						try
						{
							// First throws when the document has no section ViewFamilyType.
							// Returning then leaves the using block, and disposing the started
							// transaction rolls it back.
							vt = collector.OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().Where(m => m.ViewFamily == ViewFamily.Section)
								.First();
						}
						catch (Exception)
						{
							var dialog = new Dialog("未找到剖面视图族，请载入剖面族后再运行本程序。", "提示");
							dialog.ShowDialog();
							return;
						}

						var vs = ViewSection.CreateSection(doc, vt.Id, boundingBoxXyz);
						vs.ViewTemplateId = ElementId.InvalidElementId;
						vs.DetailLevel = ViewDetailLevel.Fine;
						vs.DisplayStyle = DisplayStyle.Wireframe;
						doc.Regenerate();
						tran.Commit();
						// The view is activated only after Commit, because Revit does not allow
						// changing the active view while a transaction is open.
						uidoc.ActiveView = vs;
					}
					catch (Exception)
					{
						// A failure after Commit leaves the transaction no longer started, so no
						// message is shown for it.
						if (tran.GetStatus() == TransactionStatus.Started)
						{
							var dialog = new Dialog("无法生成剖面，请重新执行命令。", "提示");
							dialog.ShowDialog();
							tran.RollBack();
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Builds a right-handed frame where Y is world up, Z is the horizontal normal to the pipe
		/// and X is the horizontal pipe direction. For direction (1,0,0), Z = (1,0,0)×(0,0,1) =
		/// (0,-1,0) and X = (0,0,1)×(0,-1,0) = (1,0,0). Both recognised dirType strings build this
		/// frame, and any other string returns Identity.
		/// </summary>
		public static Transform GetTransformByLineDir(XYZ pipeLineOrientation, XYZ origin, string dirType)
		{
			var tf = Transform.Identity;
			// Dropping Z keeps the frame level for sloped pipes.
			var horizontalPipeLineOrientation = new XYZ(pipeLineOrientation.X, pipeLineOrientation.Y, 0);
			if (dirType == "顺方向")
			{
				var z = XYZ.BasisZ;
				var x = horizontalPipeLineOrientation.CrossProduct(z).Normalize();
				var y = z.CrossProduct(x);
				tf.BasisY = z;
				tf.BasisZ = x;

				tf.BasisX = y;
				tf.Origin = origin;
			}
			else if (dirType == "反方向")
			{
				var z = XYZ.BasisZ;
				var x = horizontalPipeLineOrientation.CrossProduct(z).Normalize();
				var y = z.CrossProduct(x);
				tf.BasisY = z;
				tf.BasisZ = x;

				tf.BasisX = y;
				tf.Origin = origin;
			}

			return tf;
		}


		/// <summary>
		/// Returns the absolute elevation of one plane of a plan view's range: the referenced
		/// level's elevation plus that plane's offset. For example, a level at 10 ft with offset -4
		/// gives 6 ft. Enum values not handled below return 0.
		/// </summary>
		public static double GetPlanViewRange(ViewPlan viewPlan,
			PlanViewPlane planViewPlane, Document doc)
		{
			var vr = viewPlan.GetViewRange();
			var currentHeight = viewPlan.GenLevel.Elevation;
			Level level = null;
			var elevation = 0.0;
			switch (planViewPlane)
			{
				case PlanViewPlane.ViewDepth:
					level = doc.GetElement(vr.GetLevelId(PlanViewPlane.ViewDepth)) as Level;
					elevation = level.get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();
					return elevation + vr.GetOffset(PlanViewPlane.ViewDepth);

				case PlanViewPlane.TopClipPlane:
					level = doc.GetElement(vr.GetLevelId(PlanViewPlane.TopClipPlane)) as Level;
					// With no top level, falls back to 2 m above the view's own level.
					if (level == null)
						//没有顶标高
						return currentHeight + 6.561679790026247;
					elevation = level.get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();
					return elevation + vr.GetOffset(PlanViewPlane.TopClipPlane);
				case PlanViewPlane.BottomClipPlane:
					level = doc.GetElement(vr.GetLevelId(PlanViewPlane.BottomClipPlane)) as Level;
					// Falls back to 2 m below the view's own level when there is no bottom level.
					if (level == null)
						//没有底标高
						return currentHeight - 6.561679790026247;
					elevation = level.get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();
					return elevation + vr.GetOffset(PlanViewPlane.BottomClipPlane);
				case PlanViewPlane.CutPlane:
					level = doc.GetElement(vr.GetLevelId(PlanViewPlane.CutPlane)) as Level;
					elevation = level.get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();
					return elevation + vr.GetOffset(PlanViewPlane.CutPlane);
			}

			return 0d;
		}
	}
}
