/*
 * Builds, for each test, a Revit document with one level, a floor plan made active on it, and the
 * UIDocument and UIApplication around it. It also provides helpers to create pipes and
 * connector-bearing fittings, to find a connector by position, and to join two elements at a
 * point. The assembly attribute runs tests one at a time, since tests clear and read shared static
 * state such as TaskDialog.Shown.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EllaNia.Tests
{
    // A document with one level, a floor plan on it made active, and the UI around it.
    internal sealed class Host
    {
        /// <summary>
        /// Multiplying a metre count by M converts it to feet. For example, 5 * M is about 16.40 ft
        /// and 10 * M about 32.81 ft.
        /// </summary>
        public const double M = 1 / 0.3048; // one metre in feet
        public readonly Document Doc = new Document();
        public readonly Level Level;
        public readonly ViewPlan Plan;
        public readonly UIDocument UiDoc;
        public readonly UIApplication UiApp;

        /// <summary>
        /// The level is created first because the floor plan needs its id. The plan also needs the
        /// document's floor-plan ViewFamilyType, found through Vft.
        /// </summary>
        public Host(double levelFeet = 0)
        {
            Level = Level.Create(Doc, levelFeet);
            Plan = ViewPlan.Create(Doc, Vft(ViewFamily.FloorPlan).Id, Level.Id);
            UiDoc = new UIDocument(Doc) { ActiveView = Plan };
            UiApp = new UIApplication(UiDoc);
        }

        /// <summary>
        /// LINQ First throws when the document holds no type of the requested family. This matters
        /// in tests that delete a type before calling it.
        /// </summary>
        public ViewFamilyType Vft(ViewFamily family) =>
            new FilteredElementCollector(Doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().First(v => v.ViewFamily == family);

        /// <summary>
        /// Both the system type id and the pipe type id are passed as invalid, and the pipe is
        /// placed on the host level from a to b.
        /// </summary>
        public Pipe Pipe(XYZ a, XYZ b) => Autodesk.Revit.DB.Plumbing.Pipe.Create(Doc, ElementId.InvalidElementId, ElementId.InvalidElementId, Level.Id, a, b);

        // A pipe fitting (or sprinkler) with a piping connector of the given type at each point.
        public FamilyInstance Fitting(BuiltInCategory category, ConnectorType type, params XYZ[] points)
        {
            // Each call creates a new family named after the category. The instance is placed at
            // the first point and gets one connector per point, inserted in the order given;
            // FindConnectorInListIsNearest indexes the connector list by that order.
            var family = new Family(Doc, category.ToString(), category);
            var symbol = (FamilySymbol)Doc.GetElement(family.GetFamilySymbolIds().First());
            var fi = Doc.Create.NewFamilyInstance(points[0], symbol, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            foreach (var p in points)
                fi.MEPModel.ConnectorManager.Connectors.Insert(new Connector(fi, p, Domain.DomainPiping, type));
            return fi;
        }

        /// <summary>
        /// Shortcut for a plain pipe fitting whose connectors are all End connectors.
        /// </summary>
        public FamilyInstance Fitting(params XYZ[] points) => Fitting(BuiltInCategory.OST_PipeFitting, ConnectorType.End, points);

        /// <summary>
        /// MEP curves use their own ConnectorManager, and any other element is cast to
        /// FamilyInstance. The first connector whose origin is almost equal to p is returned, and
        /// First throws if none matches.
        /// </summary>
        public static Connector At(Element e, XYZ p) =>
            (e is MEPCurve c ? c.ConnectorManager : ((FamilyInstance)e).MEPModel.ConnectorManager)
            .Connectors.Cast<Connector>().First(x => x.Origin.IsAlmostEqualTo(p));

        /// <summary>
        /// Both elements need a connector at p, otherwise At throws before anything is connected.
        /// </summary>
        public static void Join(Element a, Element b, XYZ p) => At(a, p).ConnectTo(At(b, p));

        /// <summary>
        /// Uses a tolerance of 1e-9 ft. The failure message prints both points.
        /// </summary>
        public static void Near(XYZ expected, XYZ actual) =>
            Assert.True(expected.IsAlmostEqualTo(actual, 1e-9), $"expected {expected}, got {actual}");
    }
}
