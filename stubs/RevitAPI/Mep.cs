// Stand-in for Autodesk's Revit API (RevitAPI.dll): MEP curves (Pipe, Duct, CableTray, Conduit),
// duct types, MEP models and connectors.
// An MEP curve has a LocationCurve and two End connectors at its ends; setting
// LocationCurve.Curve moves them with the ends. Its geometry is a box along the line: width
// across, height up. Sizes of a new curve (parameters, in feet): pipe RBS_PIPE_OUTER_DIAMETER
// 100 mm; round duct RBS_CURVE_DIAMETER_PARAM 300 mm; rectangular duct RBS_CURVE_WIDTH_PARAM
// 400 mm and RBS_CURVE_HEIGHT_PARAM 200 mm; cable tray RBS_CABLETRAY_WIDTH_PARAM 200 mm and
// RBS_CABLETRAY_HEIGHT_PARAM 100 mm; conduit RBS_CONDUIT_DIAMETER_PARAM 25 mm. A duct's shape
// comes from its DuctType (a new Document holds a round and a rectangular one). The stand-in
// keeps no pipe, system, cable tray or conduit types, so those ids may be InvalidElementId; the
// level id must be a level of the document.
// Stand-in-only members: the public constructor
//   new Connector(Element owner, XYZ origin, Domain domain, ConnectorType connectorType);
// a host gives a fitting or sprinkler its connectors with
//   instance.MEPModel.ConnectorManager.Connectors.Insert(connector).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Represents pipes, ducts, cable trays and conduits as elements that each build two End
    /// connectors at the ends of their location line, inside a fresh ConnectorManager, and move
    /// them whenever the location changes. Each Create method first checks the level, then sets the
    /// size parameters, then hands the curve to the document. Each subclass reads its box
    /// cross-section back from those parameters for its geometry. Connectors record joins on both
    /// sides at once, so each side lists the other.
    /// </summary>
    public enum Domain
    {
        DomainUndefined,
        DomainHvac,
        DomainElectrical,
        DomainPiping,
        DomainCableTrayConduit
    }

    [Flags]
    public enum ConnectorType
    {
        Undefined = 0,
        End = 1,
        Curve = 2,
        Physical = End | Curve,
        Logical = 4
    }

    public enum ConnectorProfileType
    {
        Round,
        Rectangular
    }

    public class Connector
    {
        private readonly List<Connector> refs = new List<Connector>();

        public Connector(Element owner, XYZ origin, Domain domain, ConnectorType connectorType)
        {
            Owner = owner;
            Origin = origin;
            Domain = domain;
            ConnectorType = connectorType;
        }

        public Element Owner { get; }

        public XYZ Origin { get; internal set; }

        public Domain Domain { get; }

        public ConnectorType ConnectorType { get; }

        // A new set of the connectors joined to this one.
        public ConnectorSet AllRefs => new ConnectorSet(refs);

        public bool IsConnected => refs.Count > 0;

        public bool IsConnectedTo(Connector connector) => refs.Contains(connector);

        // Joins both sides; joining an already joined pair changes nothing.
        public void ConnectTo(Connector connector)
        {
            if (connector.Owner == Owner)
                throw new ArgumentException("A connector cannot be connected to a connector of the same element.");
            if (refs.Contains(connector))
                return;
            refs.Add(connector);
            connector.refs.Add(this);
        }

        public void DisconnectFrom(Connector connector)
        {
            if (connector == null || !refs.Contains(connector))
                throw new InvalidOperationException("The connectors are not connected.");
            refs.Remove(connector);
            connector.refs.Remove(this);
        }
    }

    public class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> connectors;

        internal ConnectorSet(IEnumerable<Connector> connectors)
        {
            this.connectors = connectors.ToList();
        }

        public int Size => connectors.Count;

        public bool Insert(Connector item)
        {
            if (item == null || connectors.Contains(item))
                return false;
            connectors.Add(item);
            return true;
        }

        public ConnectorSetIterator ForwardIterator() => new ConnectorSetIterator(connectors.ToList());

        public IEnumerator GetEnumerator() => ForwardIterator();
    }

    public class ConnectorSetIterator : IEnumerator
    {
        private readonly List<Connector> connectors;
        private int index = -1;

        internal ConnectorSetIterator(List<Connector> connectors)
        {
            this.connectors = connectors;
        }

        public object Current => index >= 0 && index < connectors.Count ? connectors[index] : null;

        public bool MoveNext() => ++index < connectors.Count;

        public void Reset() => index = -1;
    }

    public class ConnectorManager
    {
        internal ConnectorManager()
        {
        }

        // The element's own set: Insert changes it.
        public ConnectorSet Connectors { get; } = new ConnectorSet(Enumerable.Empty<Connector>());
    }

    public class MEPModel
    {
        internal MEPModel()
        {
        }

        public ConnectorManager ConnectorManager { get; } = new ConnectorManager();
    }

    public class MEPCurve : Element
    {
        private readonly Domain domain;
        private Connector startConnector;
        private Connector endConnector;

        internal MEPCurve(BuiltInCategory category, Domain domain, XYZ start, XYZ end)
        {
            Category = new Category(category);
            this.domain = domain;
            location = new LocationCurve(this, Line.CreateBound(start, end));
            CreateConnectors();
        }

        public ConnectorManager ConnectorManager { get; private set; }

        internal virtual double CrossWidth => 0;

        internal virtual double CrossHeight => CrossWidth;

        public override GeometryElement get_Geometry(Options options)
        {
            var curve = ((LocationCurve)location).Curve;
            var solid = Solid.AlongLine(curve.GetEndPoint(0), curve.GetEndPoint(1), CrossWidth, -CrossHeight / 2, CrossHeight / 2);
            return new GeometryElement(new GeometryObject[] { solid });
        }

        internal override IEnumerable<Connector> OwnConnectors() => ConnectorManager.Connectors.Cast<Connector>();

        internal override void OnLocationChanged()
        {
            var curve = ((LocationCurve)location).Curve;
            startConnector.Origin = curve.GetEndPoint(0);
            endConnector.Origin = curve.GetEndPoint(1);
        }

        // The copy has new, unconnected end connectors.
        internal override Element CopyMoved(XYZ translation)
        {
            var copy = (MEPCurve)base.CopyMoved(translation);
            copy.CreateConnectors();
            return copy;
        }

        internal static void CheckLevel(Document document, ElementId levelId)
        {
            if (!(document.GetElement(levelId) is Level))
                throw new ArgumentException("levelId is not a level of the document.");
        }

        private void CreateConnectors()
        {
            var curve = ((LocationCurve)location).Curve;
            startConnector = new Connector(this, curve.GetEndPoint(0), domain, ConnectorType.End);
            endConnector = new Connector(this, curve.GetEndPoint(1), domain, ConnectorType.End);
            ConnectorManager = new ConnectorManager();
            ConnectorManager.Connectors.Insert(startConnector);
            ConnectorManager.Connectors.Insert(endConnector);
        }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : MEPCurve
    {
        private Pipe(XYZ start, XYZ end) : base(BuiltInCategory.OST_PipeCurves, Domain.DomainPiping, start, end)
        {
        }

        public static Pipe Create(Document document, ElementId systemTypeId, ElementId pipeTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            CheckLevel(document, levelId);
            var pipe = new Pipe(startPoint, endPoint) { Name = "Pipe" };
            pipe.SetParameter(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER, 100 / 304.8);
            return document.AddElement(pipe);
        }

        internal override double CrossWidth => ParameterValue(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER);
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class DuctType : ElementType
    {
        internal DuctType(ConnectorProfileType shape)
        {
            Shape = shape;
        }

        public ConnectorProfileType Shape { get; }
    }

    // A round duct has RBS_CURVE_DIAMETER_PARAM and no width or height; a rectangular one has
    // RBS_CURVE_WIDTH_PARAM and RBS_CURVE_HEIGHT_PARAM and no diameter.
    public class Duct : MEPCurve
    {
        private Duct(XYZ start, XYZ end) : base(BuiltInCategory.OST_DuctCurves, Domain.DomainHvac, start, end)
        {
        }

        public static Duct Create(Document document, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ startPoint, XYZ endPoint)
        {
            if (!(document.GetElement(ductTypeId) is DuctType type))
                throw new ArgumentException("ductTypeId is not a duct type of the document.");
            CheckLevel(document, levelId);
            var duct = new Duct(startPoint, endPoint) { Name = type.Name };
            if (type.Shape == ConnectorProfileType.Round)
            {
                duct.SetParameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, 300 / 304.8);
            }
            else
            {
                duct.SetParameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, 400 / 304.8);
                duct.SetParameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, 200 / 304.8);
            }
            return document.AddElement(duct);
        }

        private Parameter Diameter => get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM);

        internal override double CrossWidth => Diameter?.AsDouble() ?? ParameterValue(BuiltInParameter.RBS_CURVE_WIDTH_PARAM);

        internal override double CrossHeight => Diameter?.AsDouble() ?? ParameterValue(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM);
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class CableTray : MEPCurve
    {
        private CableTray(XYZ start, XYZ end) : base(BuiltInCategory.OST_CableTray, Domain.DomainCableTrayConduit, start, end)
        {
        }

        public static CableTray Create(Document document, ElementId cableTrayType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            CheckLevel(document, levelId);
            var tray = new CableTray(startPoint, endPoint) { Name = "Cable Tray" };
            tray.SetParameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM, 200 / 304.8);
            tray.SetParameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM, 100 / 304.8);
            return document.AddElement(tray);
        }

        internal override double CrossWidth => ParameterValue(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM);

        internal override double CrossHeight => ParameterValue(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM);
    }

    public class Conduit : MEPCurve
    {
        private Conduit(XYZ start, XYZ end) : base(BuiltInCategory.OST_Conduit, Domain.DomainCableTrayConduit, start, end)
        {
        }

        public static Conduit Create(Document document, ElementId conduitType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            CheckLevel(document, levelId);
            var conduit = new Conduit(startPoint, endPoint) { Name = "Conduit" };
            conduit.SetParameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM, 25 / 304.8);
            return document.AddElement(conduit);
        }

        internal override double CrossWidth => ParameterValue(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM);
    }
}
