/*
 * Tests CmdParallelSection end to end: a pipe pick is queued, the command is executed, and the
 * resulting section's crop box, detail level and display style are checked. Further tests cover
 * the paths where nothing is created, and the static GetPlanViewRange helper. Results are observed
 * through the active view, the count of ViewSection elements and TaskDialog.Shown, since Run
 * discards the command's result and message.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Xunit;
using static EllaNia.Tests.Host;

namespace EllaNia.Tests
{
    public class ParallelSectionTests
    {
        /// <summary>
        /// Each run gets new ExternalCommandData and an empty ElementSet, and msg stays local.
        /// </summary>
        private static void Run(Host h)
        {
            string msg = null;
            new CmdParallelSection().Execute(new ExternalCommandData(h.UiApp), ref msg, new ElementSet());
        }

        private static int Sections(Host h) => new FilteredElementCollector(h.Doc).OfClass(typeof(ViewSection)).Count();

        /// <summary>
        /// The pipe is 10.77 ft long (the square root of 64+36+16), so half is about 5.39 ft. The
        /// horizontal direction (8,6) normalises to (0.8,0.6), pointing towards rising Y whichever
        /// way the pipe was drawn. BasisZ is along × Z = (0.6,-0.8,0). The box spans half plus 1 m
        /// either side along the pipe, from 5 m below the low end at z 10 up to 3 m above the high
        /// end at z 14, with a depth of −1 m to 2 m.
        /// </summary>
        [Fact]
        public void SlopedPipeGivesActiveSectionFramingIt()
        {
            var h = new Host();
            XYZ a = new XYZ(8, 6, 14), b = new XYZ(0, 0, 10); // drawn towards falling Y
            h.UiDoc.Selection.QueuePick(new Reference(h.Pipe(a, b)));
            Run(h);

            var vs = Assert.IsType<ViewSection>(h.UiDoc.ActiveView);
            var box = vs.CropBox;
            var half = a.DistanceTo(b) / 2;
            var along = new XYZ(0.8, 0.6, 0); // horizontal, towards rising Y
            Near(new XYZ(4, 3, 10 - 5 * M), box.Transform.Origin); // midpoint, 5 m below the low end
            Near(along, box.Transform.BasisX);
            Near(XYZ.BasisZ, box.Transform.BasisY);
            Near(along.CrossProduct(XYZ.BasisZ), box.Transform.BasisZ);
            Near(new XYZ(-half - M, 0, -M), box.Min);
            Near(new XYZ(half + M, (14 + 3 * M) - (10 - 5 * M), 2 * M), box.Max); // up to 3 m above the high end
            Assert.Equal(ViewDetailLevel.Fine, vs.DetailLevel);
            Assert.Equal(DisplayStyle.Wireframe, vs.DisplayStyle);
            Assert.Equal(1, Sections(h));
        }

        /// <summary>
        /// A vertical pipe has no horizontal run, and the expected fallback direction is −X. The
        /// origin keeps the pipe's x and y and sits 5 m below its lower end at z 0.
        /// </summary>
        [Fact]
        public void VerticalPipeSectionRunsAlongMinusX()
        {
            var h = new Host();
            h.UiDoc.Selection.QueuePick(new Reference(h.Pipe(new XYZ(1, 2, 0), new XYZ(1, 2, 10))));
            Run(h);

            var tf = Assert.IsType<ViewSection>(h.UiDoc.ActiveView).CropBox.Transform;
            Near(new XYZ(-1, 0, 0), tf.BasisX);
            Near(XYZ.BasisZ, tf.BasisY);
            Near(new XYZ(1, 2, -5 * M), tf.Origin);
        }

        /// <summary>
        /// With no pick queued the pick is cancelled. The plan stays active, no section exists, and
        /// no dialog is shown.
        /// </summary>
        [Fact]
        public void CancelledPickCreatesNothing()
        {
            var h = new Host();
            TaskDialog.Shown.Clear();
            Run(h);

            Assert.Same(h.Plan, h.UiDoc.ActiveView);
            Assert.Equal(0, Sections(h));
            Assert.Empty(TaskDialog.Shown);
        }

        /// <summary>
        /// After the section ViewFamilyType is deleted, exactly one dialog with this message is
        /// expected, and no section is created.
        /// </summary>
        [Fact]
        public void MissingSectionTypeIsReportedAndNothingCreated()
        {
            var h = new Host();
            h.Doc.Delete(h.Vft(ViewFamily.Section).Id);
            h.UiDoc.Selection.QueuePick(new Reference(h.Pipe(new XYZ(0, 0, 10), new XYZ(10, 0, 10))));
            TaskDialog.Shown.Clear();
            Run(h);

            Assert.Equal(new[] { "未找到剖面视图族，请载入剖面族后再运行本程序。" }, TaskDialog.Shown);
            Assert.Same(h.Plan, h.UiDoc.ActiveView);
            Assert.Equal(0, Sections(h));
        }

        /// <summary>
        /// The drafting view is rejected with a single dialog containing this text. The queued pick
        /// is still returned by PickObject afterwards, which shows the check happens before any
        /// pick is taken.
        /// </summary>
        [Fact]
        public void DraftingViewIsRefusedBeforeAnyPick()
        {
            var h = new Host();
            var drafting = ViewDrafting.Create(h.Doc, h.Vft(ViewFamily.Drafting).Id);
            h.UiDoc.ActiveView = drafting;
            var pick = new Reference(h.Pipe(new XYZ(0, 0, 10), new XYZ(10, 0, 10)));
            h.UiDoc.Selection.QueuePick(pick);
            TaskDialog.Shown.Clear();
            Run(h);

            Assert.Contains("绘图视图", Assert.Single(TaskDialog.Shown));
            Assert.Equal(0, Sections(h));
            Assert.Same(drafting, h.UiDoc.ActiveView);
            Assert.Same(pick, h.UiDoc.Selection.PickObject(ObjectType.Element, null, "")); // still queued
        }

        /// <summary>
        /// Each plane is expected at its level's elevation plus its offset. The cut plane keeps the
        /// host level at 10 m, so it lands at 10 m + 4 ft. Top clip is 20 m + 0.5 ft, bottom clip
        /// is 0 + 1.5 ft, and view depth is 0 − 2 ft, each compared to 9 digits.
        /// </summary>
        [Fact]
        public void PlanViewRangeFromLevelsAndOffsets()
        {
            var h = new Host(10 * M);
            var low = Level.Create(h.Doc, 0);
            var high = Level.Create(h.Doc, 20 * M);
            var range = h.Plan.GetViewRange();
            range.SetLevelId(PlanViewPlane.TopClipPlane, high.Id);
            range.SetOffset(PlanViewPlane.TopClipPlane, 0.5);
            range.SetOffset(PlanViewPlane.CutPlane, 4);
            range.SetLevelId(PlanViewPlane.BottomClipPlane, low.Id);
            range.SetOffset(PlanViewPlane.BottomClipPlane, 1.5);
            range.SetLevelId(PlanViewPlane.ViewDepth, low.Id);
            range.SetOffset(PlanViewPlane.ViewDepth, -2);
            h.Plan.SetViewRange(range);

            double At(PlanViewPlane p) => CmdParallelSection.GetPlanViewRange(h.Plan, p, h.Doc);
            Assert.Equal(20 * M + 0.5, At(PlanViewPlane.TopClipPlane), 9);
            Assert.Equal(10 * M + 4, At(PlanViewPlane.CutPlane), 9);
            Assert.Equal(1.5, At(PlanViewPlane.BottomClipPlane), 9);
            Assert.Equal(-2, At(PlanViewPlane.ViewDepth), 9);
        }

        /// <summary>
        /// With no top or bottom level set, the expected results are exactly 2 m above and 2 m
        /// below the view's 10 m level.
        /// </summary>
        [Fact]
        public void PlanViewRangeWithoutTopOrBottomLevelIsTwoMetresFromViewLevel()
        {
            var h = new Host(10 * M);
            var range = h.Plan.GetViewRange();
            range.SetLevelId(PlanViewPlane.TopClipPlane, ElementId.InvalidElementId);
            range.SetLevelId(PlanViewPlane.BottomClipPlane, ElementId.InvalidElementId);
            h.Plan.SetViewRange(range);

            Assert.Equal(12 * M, CmdParallelSection.GetPlanViewRange(h.Plan, PlanViewPlane.TopClipPlane, h.Doc), 9);
            Assert.Equal(8 * M, CmdParallelSection.GetPlanViewRange(h.Plan, PlanViewPlane.BottomClipPlane, h.Doc), 9);
        }
    }
}
