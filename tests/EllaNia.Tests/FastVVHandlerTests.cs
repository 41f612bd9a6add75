/*
 * Tests the view-filter handlers of FastVVViewModel and the ViewFilterData rows they read, each
 * run against a fresh Host floor plan. Filter creates a pipe-curve filter and attaches it to the
 * plan. Row wraps a ViewFilterData together with the line and fill check states. Raise queues the
 * handler as an ExternalEvent and then runs the queue. Because every test builds its own Host, no
 * filter or override state carries over between tests.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using EllaNia.Data;
using EllaNia.ViewModels;
using Xunit;

namespace EllaNia.Tests
{
    public class FastVVHandlerTests
    {
        /// <summary>
        /// The filter must be added to the plan before its overrides or visibility are set or read,
        /// because those calls address the view's own filter list.
        /// </summary>
        private static ParameterFilterElement Filter(Host h, string name)
        {
            var f = ParameterFilterElement.Create(h.Doc, name, new List<ElementId> { new ElementId((int)BuiltInCategory.OST_PipeCurves) });
            h.Plan.AddFilter(f.Id);
            return f;
        }

        /// <summary>
        /// ViewFilterData first reads the view's current state in its constructor, and the
        /// initializer then overwrites visibility, colour and transparency. The row therefore
        /// carries the values the handler should apply, not the values already in the view.
        /// </summary>
        private static FastVVViewModel.ExternalEventInitData Row(Host h, FilterElement f, bool visible, byte[] color, int transparency, bool line, bool fill)
        {
            var data = new ViewFilterData(h.Plan, f) { FilterVisible = visible, Color = color, Transparency = transparency };
            return new FastVVViewModel.ExternalEventInitData { ViewFilterData = data, IsLineColorChecked = line, IsFillColorChecked = fill };
        }

        /// <summary>
        /// Raise only queues the handler. RunQueued is what executes it against the host's
        /// UIApplication. Without it the asserts would see the view unchanged.
        /// </summary>
        private static void Raise(Host h, IExternalEventHandler handler)
        {
            ExternalEvent.Create(handler).Raise();
            ExternalEvent.RunQueued(h.UiApp);
        }

        /// <summary>
        /// Each of the five rows exercises one branch of the edit handler: hidden, line colour
        /// only, the white marker, line plus fill, and fill only.
        /// </summary>
        [Fact]
        public void EditAppliesVisibilityColoursFillAndTransparency()
        {
            var h = new Host();
            var red = new Color(200, 0, 0);
            var hidden = Filter(h, "hidden");
            h.Plan.SetFilterOverrides(hidden.Id, new OverrideGraphicSettings().SetProjectionLineColor(red));
            var line = Filter(h, "line");
            var white = Filter(h, "white");
            h.Plan.SetFilterOverrides(white.Id, new OverrideGraphicSettings().SetProjectionLineColor(red));
            var fill = Filter(h, "fill");
            var fillOnly = Filter(h, "fillOnly");
            // The expected fill pattern is whichever FillPatternElement the collector returns
            // first.
            var solid = new FilteredElementCollector(h.Doc).OfClass(typeof(FillPatternElement)).First();

            Raise(h, new FastVVViewModel.EditViewFiltersHandler
            {
                initDataList = new List<FastVVViewModel.ExternalEventInitData>
                {
                    Row(h, hidden, false, new byte[] { 1, 2, 3 }, 60, true, true),
                    Row(h, line, true, new byte[] { 10, 20, 30 }, 40, true, false),
                    Row(h, white, true, new byte[] { 255, 255, 255, 0 }, 0, true, true),
                    Row(h, fill, true, new byte[] { 7, 8, 9 }, 0, true, true),
                    Row(h, fillOnly, true, new byte[] { 4, 5, 6 }, 0, false, true),
                }
            });

            // A row with FilterVisible false only switches visibility off. The red line colour set
            // earlier survives, and the requested transparency of 60 is not applied.
            Assert.False(h.Plan.GetFilterVisibility(hidden.Id));
            var o = h.Plan.GetFilterOverrides(hidden.Id);
            Assert.Equal(200, o.ProjectionLineColor.Red); // hidden only: overrides untouched
            Assert.Equal(0, o.Transparency);

            // Line checked without fill sets the line colour to 10,20,30 and transparency to 40,
            // and leaves no surface pattern.
            Assert.True(h.Plan.GetFilterVisibility(line.Id));
            o = h.Plan.GetFilterOverrides(line.Id);
            Assert.Equal(new byte[] { 10, 20, 30 }, new[] { o.ProjectionLineColor.Red, o.ProjectionLineColor.Green, o.ProjectionLineColor.Blue });
            Assert.Equal(ElementId.InvalidElementId, o.SurfaceForegroundPatternId);
            Assert.Equal(40, o.Transparency);

            // The four-byte white marker {255,255,255,0} clears the red line colour set before the
            // edit, even with both boxes checked, and sets no fill.
            o = h.Plan.GetFilterOverrides(white.Id);
            Assert.False(o.ProjectionLineColor.IsValid);
            Assert.Equal(ElementId.InvalidElementId, o.SurfaceForegroundPatternId);

            o = h.Plan.GetFilterOverrides(fill.Id);
            Assert.Equal(solid.Id, o.SurfaceForegroundPatternId);
            Assert.Equal(new byte[] { 7, 8, 9 }, new[] { o.SurfaceForegroundPatternColor.Red, o.SurfaceForegroundPatternColor.Green, o.SurfaceForegroundPatternColor.Blue });

            // With fill checked alone, the solid pattern takes the row colour 4,5,6 and no line
            // colour is set.
            o = h.Plan.GetFilterOverrides(fillOnly.Id); // fill checked alone: fill, no line colour
            Assert.False(o.ProjectionLineColor.IsValid);
            Assert.Equal(solid.Id, o.SurfaceForegroundPatternId);
            Assert.Equal(new byte[] { 4, 5, 6 }, new[] { o.SurfaceForegroundPatternColor.Red, o.SurfaceForegroundPatternColor.Green, o.SurfaceForegroundPatternColor.Blue });
        }

        /// <summary>
        /// In both cases the filter leaves the view's filter list. Only when fromProject is true is
        /// the element also deleted from the document, which the null GetElement check
        /// distinguishes.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeleteRemovesFromViewOrProject(bool fromProject)
        {
            var h = new Host();
            var gone = Filter(h, "gone");
            var kept = Filter(h, "kept");

            Raise(h, new FastVVViewModel.DeleteViewFiltersHandler { IsDeleteFromProject = fromProject, needDeleFilterIds = new List<ElementId> { gone.Id } });

            Assert.Equal(new[] { kept.Id }, h.Plan.GetFilters());
            Assert.Equal(fromProject, h.Doc.GetElement(gone.Id) == null);
        }

        /// <summary>
        /// The constructor reads the line colour as three bytes, plus the name, visibility and
        /// surface transparency. A filter with no line colour reads as the four-byte white marker,
        /// the same value the edit handler treats as "no colour".
        /// </summary>
        [Fact]
        public void FilterDataReadsColourOrWhiteMarker()
        {
            var h = new Host();
            var coloured = Filter(h, "coloured");
            h.Plan.SetFilterOverrides(coloured.Id, new OverrideGraphicSettings().SetProjectionLineColor(new Color(12, 34, 56)).SetSurfaceTransparency(30));
            h.Plan.SetFilterVisibility(coloured.Id, false);
            var plain = Filter(h, "plain");

            var c = new ViewFilterData(h.Plan, coloured);
            Assert.Equal(new byte[] { 12, 34, 56 }, c.Color);
            Assert.Equal((coloured.Id.IntegerValue, "coloured", false, 30), (c.ElemId, c.FilterName, c.FilterVisible, c.Transparency));
            Assert.Equal(new byte[] { 255, 255, 255, 0 }, new ViewFilterData(h.Plan, plain).Color);
        }
    }
}
