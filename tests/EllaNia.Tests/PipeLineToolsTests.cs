/*
 * Tests the static helpers of PipeLineTools: reading width and height by element kind, the
 * location line, the nearest-connector lookups, the connectivity walk BackAllConnectedElems and
 * splitting an MEP curve in two. Networks are built with Host.Pipe, Fitting and Join, and
 * connectors are addressed by their position through At. Positions are in feet, while sizes are
 * given in millimetres and divided by 304.8.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using EllaNia.Models;
using Xunit;
using static EllaNia.Tests.Host;

namespace EllaNia.Tests
{
    public class PipeLineToolsTests
    {
        /// <summary>
        /// O to E is a 10 ft run along X, used by most tests here.
        /// </summary>
        private static readonly XYZ O = new XYZ(0, 0, 0), E = new XYZ(10, 0, 0);

        /// <summary>
        /// Builds an element of the given kind and sets its size parameters from millimetres. For
        /// example, 500 mm becomes 1.640 ft. Any unrecognised kind returns the host's Level, which
        /// has none of these parameters.
        /// </summary>
        private static Element Make(Host h, string kind, double w, double ht)
        {
            Element e;
            DuctType Duct(ConnectorProfileType s) => new FilteredElementCollector(h.Doc).OfClass(typeof(DuctType)).Cast<DuctType>().First(t => t.Shape == s);
            // Set writes to the captured e, so it must only be called after e is assigned in the
            // chosen case.
            void Set(BuiltInParameter p, double mm) => e.get_Parameter(p).Set(mm / 304.8);
            switch (kind)
            {
                case "rectDuct":
                    e = Autodesk.Revit.DB.Mechanical.Duct.Create(h.Doc, ElementId.InvalidElementId, Duct(ConnectorProfileType.Rectangular).Id, h.Level.Id, O, E);
                    Set(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, w); Set(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, ht); break;
                case "roundDuct":
                    e = Autodesk.Revit.DB.Mechanical.Duct.Create(h.Doc, ElementId.InvalidElementId, Duct(ConnectorProfileType.Round).Id, h.Level.Id, O, E);
                    Set(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, w); break;
                case "pipe":
                    e = h.Pipe(O, E); Set(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER, w); break;
                case "tray":
                    e = CableTray.Create(h.Doc, ElementId.InvalidElementId, O, E, h.Level.Id);
                    Set(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM, w); Set(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM, ht); break;
                case "conduit":
                    e = Conduit.Create(h.Doc, ElementId.InvalidElementId, O, E, h.Level.Id);
                    Set(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM, w); break;
                default:
                    e = h.Level; break;
            }
            return e;
        }

        /// <summary>
        /// Round ducts, pipes and conduits expect their diameter as the height. The "other" row, a
        /// Level, expects 0 for both width and height.
        /// </summary>
        [Theory]
        [InlineData("rectDuct", 500, 250.0)]
        [InlineData("roundDuct", 350, 350.0)] // no height parameter: its diameter
        [InlineData("pipe", 110, 110.0)]
        [InlineData("tray", 300, 150.0)]
        [InlineData("conduit", 32, 32.0)]
        [InlineData("other", 0, 0.0)]
        public void WidthAndHeightByKind(string kind, double widthMm, double heightMm)
        {
            var e = Make(new Host(), kind, widthMm, heightMm);
            Assert.Equal(widthMm / 304.8, PipeLineTools.GetPipelineElemWidth(e), 9);
            Assert.Equal(heightMm / 304.8, PipeLineTools.GetPipelineHeight(e), 9);
        }

        [Fact]
        public void LocationLineOfCurveElseNull()
        {
            var h = new Host();
            var line = PipeLineTools.GetPipeLocLine(h.Pipe(O, E));
            Near(O, line.GetEndPoint(0));
            Near(E, line.GetEndPoint(1));
            // A fitting has no curve location and null is passed straight through, and both are
            // expected to give null.
            Assert.Null(PipeLineTools.GetPipeLocLine(h.Fitting(O)));
            Assert.Null(PipeLineTools.GetPipeLocLine(null));
        }

        [Fact]
        public void FindConnectorInListIsNearest()
        {
            var h = new Host();
            var f = h.Fitting(new XYZ(9, 0, 0), new XYZ(1, 0, 0), new XYZ(5, 0, 0));
            var list = f.MEPModel.ConnectorManager.Connectors.Cast<Connector>().ToList();
            // The query (2,1,0) is √2 ≈ 1.41 from (1,0,0), √10 ≈ 3.16 from (5,0,0) and √50 ≈ 7.07
            // from (9,0,0), so the second inserted connector wins.
            Assert.Same(list[1], PipeLineTools.FindConnector(list, new XYZ(2, 1, 0)));
            Assert.Null(PipeLineTools.FindConnector(new List<Connector>(), O));
        }

        [Fact]
        public void FindConnectorOnElementSkipsLogical()
        {
            var h = new Host();
            var f = h.Fitting(new XYZ(5, 0, 0));
            f.MEPModel.ConnectorManager.Connectors.Insert(new Connector(f, new XYZ(1, 0, 0), Domain.DomainPiping, ConnectorType.Logical));
            var pipe = h.Pipe(O, E);
            // The Logical connector sits exactly at the query point yet is skipped, so the End
            // connector 4 ft away is returned. For the pipe, (8,1,0) is √5 ≈ 2.24 from E and √65 ≈
            // 8.06 from O.
            Assert.Same(At(f, new XYZ(5, 0, 0)), PipeLineTools.FindConnector(f, new XYZ(1, 0, 0)));
            Assert.Same(At(pipe, E), PipeLineTools.FindConnector(pipe, new XYZ(8, 1, 0)));
        }

        /// <summary>
        /// Layout: a sprinkler at z 1, a low riser up to the tee at z 5, and a tee at z 5 and 6
        /// with a horizontal branch off it at z 5.5. Above that, a high riser runs to z 9, where
        /// the horizontal main starts.
        /// </summary>
        [Fact]
        public void WalkUpRiserThroughFittingToSprinklerStopsAtHorizontal()
        {
            var h = new Host();
            XYZ p1 = new XYZ(0, 0, 1), p5 = new XYZ(0, 0, 5), p6 = new XYZ(0, 0, 6), p9 = new XYZ(0, 0, 9), b = new XYZ(1, 0, 5.5);
            var sprinkler = h.Fitting(BuiltInCategory.OST_Sprinklers, ConnectorType.End, p1);
            var lowRiser = h.Pipe(p1, p5);
            var tee = h.Fitting(p5, p6, b);
            var highRiser = h.Pipe(p6, p9);
            var main = h.Pipe(p9, new XYZ(5, 0, 9));
            var branch = h.Pipe(b, new XYZ(5, 0, 5.5));
            Join(sprinkler, lowRiser, p1); Join(lowRiser, tee, p5); Join(tee, highRiser, p6);
            Join(highRiser, main, p9); Join(tee, branch, b);

            var ids = new List<ElementId>(); var horizontal = new List<Connector>(); var sprinklers = new List<Element>();
            // Starting from the main's own connector, the walk must collect the risers, the tee
            // and the sprinkler but neither the main nor the branch. It records the sprinkler
            // separately, and stops at the horizontal branch, adding the tee's connector and then
            // the branch's connector at b.
            PipeLineTools.BackAllConnectedElems(At(main, p9), ref ids, ref horizontal, ref sprinklers);

            Assert.Equal(new[] { highRiser.Id, tee.Id, lowRiser.Id, sprinkler.Id }.OrderBy(i => i.IntegerValue), ids.OrderBy(i => i.IntegerValue));
            Assert.Same(sprinkler, Assert.Single(sprinklers));
            Assert.Equal(new[] { At(tee, b), At(branch, b) }, horizontal);
        }

        /// <summary>
        /// Two vertical pipes join a top and a bottom fitting into a closed loop, fed from above.
        /// The test passes only if the walk terminates and lists each loop element exactly once. No
        /// connector is horizontal, so that list stays empty.
        /// </summary>
        [Fact]
        public void WalkRoundALoopEnds()
        {
            var h = new Host();
            XYZ a1 = new XYZ(0, 0, 10), a2 = new XYZ(1, 0, 10), a3 = new XYZ(0.5, 0, 11), b1 = new XYZ(0, 0, 0), b2 = new XYZ(1, 0, 0);
            var top = h.Fitting(a1, a2, a3);
            var bottom = h.Fitting(b1, b2);
            var left = h.Pipe(b1, a1);
            var right = h.Pipe(b2, a2);
            var feed = h.Pipe(a3, new XYZ(0.5, 0, 15));
            Join(top, left, a1); Join(top, right, a2); Join(bottom, left, b1); Join(bottom, right, b2); Join(top, feed, a3);

            var ids = new List<ElementId>(); var horizontal = new List<Connector>(); var sprinklers = new List<Element>();
            PipeLineTools.BackAllConnectedElems(At(feed, a3), ref ids, ref horizontal, ref sprinklers);

            Assert.Equal(new[] { top.Id, bottom.Id, left.Id, right.Id }.OrderBy(i => i.IntegerValue), ids.OrderBy(i => i.IntegerValue));
            Assert.Empty(horizontal);
        }

        [Fact]
        public void SplitInMiddleGivesNewStartPieceAndOriginalAsEndPiece()
        {
            var h = new Host();
            var pipe = h.Pipe(O, E);
            var startFitting = h.Fitting(O);
            var endFitting = h.Fitting(E);
            Join(pipe, startFitting, O); Join(pipe, endFitting, E);

            // With a gap of 1 ft centred on x = 5, the new piece covers 0 to 4.5 and comes first.
            // The original pipe is shortened to 5.5 to 10 and comes second.
            var pieces = PipeLineTools.SliceMEPCurveIntoTwo(pipe, new XYZ(5, 0, 0), h.Doc, 1);

            Assert.Equal(2, pieces.Count);
            var first = pieces[0];
            Assert.NotEqual(pipe.Id, first.Id);
            Assert.Same(pipe, pieces[1]);
            var firstLine = PipeLineTools.GetPipeLocLine(first);
            Near(O, firstLine.GetEndPoint(0)); Near(new XYZ(4.5, 0, 0), firstLine.GetEndPoint(1));
            var endLine = PipeLineTools.GetPipeLocLine(pipe);
            Near(new XYZ(5.5, 0, 0), endLine.GetEndPoint(0)); Near(E, endLine.GetEndPoint(1));
            // The new piece takes over the start fitting's connection. The cut end at 5.5 is left
            // unconnected, and the original keeps its end fitting.
            Assert.True(At(first, O).IsConnectedTo(At(startFitting, O)));
            Assert.False(At(pipe, new XYZ(5.5, 0, 0)).IsConnected);
            Assert.True(At(pipe, E).IsConnectedTo(At(endFitting, E)));
        }

        /// <summary>
        /// Splitting at the start leaves no room for a start piece. Only the original pipe is
        /// returned, trimmed to begin half a gap in at 0.5, and no second pipe exists in the
        /// document.
        /// </summary>
        [Fact]
        public void SplitAtStartGivesOnlyEndPiece()
        {
            var h = new Host();
            var pipe = h.Pipe(O, E);
            var pieces = PipeLineTools.SliceMEPCurveIntoTwo(pipe, O, h.Doc, 1);

            Assert.Same(pipe, Assert.Single(pieces));
            Near(new XYZ(0.5, 0, 0), PipeLineTools.GetPipeLocLine(pipe).GetEndPoint(0));
            Assert.Single(new FilteredElementCollector(h.Doc).OfClass(typeof(Autodesk.Revit.DB.Plumbing.Pipe)));
        }

        /// <summary>
        /// At 9.95, half the gap reaches past the end at 10, so no end piece is made. The original
        /// is trimmed to end at 9.95 − 0.5 = 9.45.
        /// </summary>
        [Fact]
        public void SplitNearEndGivesOnlyStartPiece()
        {
            var h = new Host();
            var pipe = h.Pipe(O, E);
            var pieces = PipeLineTools.SliceMEPCurveIntoTwo(pipe, new XYZ(9.95, 0, 0), h.Doc, 1);

            Assert.Same(pipe, Assert.Single(pieces));
            var line = PipeLineTools.GetPipeLocLine(pipe);
            Near(O, line.GetEndPoint(0)); Near(new XYZ(9.45, 0, 0), line.GetEndPoint(1));
            Assert.Single(new FilteredElementCollector(h.Doc).OfClass(typeof(Autodesk.Revit.DB.Plumbing.Pipe)));
        }
    }
}
