// Stand-in for Autodesk's Revit API (RevitAPI.dll): elements, ids, categories, parameters,
// locations, references, levels, walls, families and links of Autodesk.Revit.DB.
// Each element keeps its parameters in a table keyed by BuiltInParameter or by name.
// Parameter.SetValueString reads the text as millimetres and stores feet (mm / 304.8).
// Stand-in-only members:
//   new Family(Document, string name, BuiltInCategory category): adds the family and one
//     FamilySymbol of the same name to the document (Revit gets families only from .rfa files).
//   RevitLinkInstance.Create(Document host, Document linked, Transform transform).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; }

        public static ElementId InvalidElementId { get; } = new ElementId(-1);

        public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;

        public override int GetHashCode() => IntegerValue;

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);

        public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
    }

    public enum BuiltInCategory
    {
        OST_GenericModel = -2000151,
        OST_Walls = -2000011,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_StructuralFraming = -2001320,
        OST_DuctCurves = -2008000,
        OST_PipeCurves = -2008044,
        OST_PipeFitting = -2008049,
        OST_Sprinklers = -2008099,
        OST_CableTray = -2008130,
        OST_Conduit = -2008132
    }

    public enum BuiltInParameter
    {
        LEVEL_ELEV,
        WALL_ATTR_WIDTH_PARAM,
        WALL_USER_HEIGHT_PARAM,
        WALL_STRUCTURAL_SIGNIFICANT,
        RBS_PIPE_OUTER_DIAMETER,
        RBS_CURVE_DIAMETER_PARAM,
        RBS_CURVE_WIDTH_PARAM,
        RBS_CURVE_HEIGHT_PARAM,
        RBS_CABLETRAY_WIDTH_PARAM,
        RBS_CABLETRAY_HEIGHT_PARAM,
        RBS_CONDUIT_DIAMETER_PARAM
    }

    public class Category
    {
        internal Category(BuiltInCategory category)
        {
            Id = new ElementId((int)category);
        }

        public ElementId Id { get; }
    }

    public class Parameter
    {
        private double value;

        internal Parameter(double value)
        {
            this.value = value;
        }

        public double AsDouble() => value;

        public int AsInteger() => (int)Math.Round(value);

        public bool Set(double value)
        {
            this.value = value;
            return true;
        }

        public bool Set(int value)
        {
            this.value = value;
            return true;
        }

        // The text is millimetres; the value kept is feet.
        public bool SetValueString(string valueString)
        {
            if (!double.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out var millimetres))
                return false;
            value = millimetres / 304.8;
            return true;
        }

        internal Parameter Copy() => new Parameter(value);
    }

    public class Element
    {
        internal int id = -1;
        internal Dictionary<object, Parameter> parameters = new Dictionary<object, Parameter>();
        internal Location location;

        internal Element()
        {
        }

        public ElementId Id => new ElementId(id);

        public string UniqueId { get; internal set; }

        public string Name { get; set; } = "";

        public Category Category { get; internal set; }

        public Document Document { get; internal set; }

        public virtual Location Location => location;

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            parameters.TryGetValue(parameterId, out var parameter) ? parameter : null;

        public Parameter LookupParameter(string name) =>
            parameters.TryGetValue(name, out var parameter) ? parameter : null;

        // Null for elements without model geometry, as in Revit.
        public virtual GeometryElement get_Geometry(Options options) => null;

        // The world-aligned box of the element's solids; an element without solids but with a
        // location point gives a box of that point; otherwise null. The view is not consulted.
        public virtual BoundingBoxXYZ get_BoundingBox(View view)
        {
            var points = Solids().SelectMany(s => s.Corners()).ToList();
            if (points.Count == 0 && Location is LocationPoint locationPoint)
                points.Add(locationPoint.Point);
            if (points.Count == 0)
                return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z))
            };
        }

        internal Parameter SetParameter(object key, double value)
        {
            var parameter = new Parameter(value);
            parameters[key] = parameter;
            return parameter;
        }

        internal double ParameterValue(BuiltInParameter key) => get_Parameter(key)?.AsDouble() ?? 0;

        internal IEnumerable<Solid> Solids()
        {
            var geometry = get_Geometry(new Options());
            return geometry == null ? Enumerable.Empty<Solid>() : Flatten(geometry).OfType<Solid>();
        }

        private static IEnumerable<GeometryObject> Flatten(IEnumerable<GeometryObject> objects) =>
            objects.SelectMany(o => o is GeometryInstance gi ? Flatten(gi.GetInstanceGeometry()) : new[] { o });

        internal virtual IEnumerable<Connector> OwnConnectors() => Enumerable.Empty<Connector>();

        // True when deleting other deletes this element too.
        internal virtual bool DependsOn(Element other) => false;

        internal virtual void OnLocationChanged()
        {
        }

        // Moves or turns the element; elements without a location are left as they are.
        internal virtual void TransformBy(Transform transform)
        {
            if (location is LocationCurve locationCurve)
                locationCurve.Curve = locationCurve.Curve.CreateTransformed(transform);
        }

        // A copy not yet in the document: same type, category and parameter values, location moved.
        internal virtual Element CopyMoved(XYZ translation)
        {
            var copy = (Element)MemberwiseClone();
            copy.parameters = parameters.ToDictionary(p => p.Key, p => p.Value.Copy());
            if (location is LocationCurve locationCurve)
                copy.location = new LocationCurve(copy, locationCurve.Curve.CreateTransformed(Transform.CreateTranslation(translation)));
            return copy;
        }
    }

    public class ElementType : Element
    {
        internal ElementType()
        {
        }
    }

    public class ElementSet
    {
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo()
        {
        }
    }

    public class Location
    {
        internal Location()
        {
        }
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point, double rotation)
        {
            Point = point;
            Rotation = rotation;
        }

        public XYZ Point { get; }

        // Radians about the Z axis, in [0, 2π).
        public double Rotation { get; }
    }

    public class LocationCurve : Location
    {
        private readonly Element owner;
        private Curve curve;

        internal LocationCurve(Element owner, Curve curve)
        {
            this.owner = owner;
            this.curve = curve;
        }

        // Setting it moves the element (an MEP curve's end connectors follow the ends).
        public Curve Curve
        {
            get => curve;
            set
            {
                curve = value;
                owner.OnLocationChanged();
            }
        }
    }

    public class Reference
    {
        public Reference(Element element)
            : this(element.Id, ElementId.InvalidElementId, PointOn(element))
        {
        }

        private Reference(ElementId elementId, ElementId linkedElementId, XYZ point)
        {
            ElementId = elementId;
            LinkedElementId = linkedElementId;
            Point = point;
        }

        public ElementId ElementId { get; }

        public ElementId LinkedElementId { get; }

        // Where a pick of this reference lands: the location point, the middle of the location
        // line, or the centre of the element's box (null if it has none).
        internal XYZ Point { get; }

        // This reference, to an element of the link's document, seen from the host document.
        public Reference CreateLinkReference(RevitLinkInstance revitLinkInstance) =>
            new Reference(revitLinkInstance.Id, ElementId,
                Point == null ? null : revitLinkInstance.GetTransform().OfPoint(Point));

        private static XYZ PointOn(Element element)
        {
            if (element.Location is LocationPoint locationPoint)
                return locationPoint.Point;
            if (element.Location is LocationCurve locationCurve && locationCurve.Curve is Line line && line.IsBound)
                return (line.GetEndPoint(0) + line.GetEndPoint(1)) / 2;
            var box = element.get_BoundingBox(null);
            return box == null ? null : (box.Min + box.Max) / 2;
        }
    }

    public class Level : Element
    {
        private Level()
        {
        }

        public static Level Create(Document document, double elevation)
        {
            var level = new Level
            {
                Category = new Category(BuiltInCategory.OST_Levels),
                Name = "Level " + (document.Elements.OfType<Level>().Count() + 1)
            };
            level.SetParameter(BuiltInParameter.LEVEL_ELEV, elevation);
            return document.AddElement(level);
        }

        // The LEVEL_ELEV parameter.
        public double Elevation => ParameterValue(BuiltInParameter.LEVEL_ELEV);
    }

    // Width is the WALL_ATTR_WIDTH_PARAM parameter (200 mm for a new wall), height the
    // WALL_USER_HEIGHT_PARAM parameter (3000 mm); its geometry is one box standing on the
    // location line.
    public class Wall : Element
    {
        private Wall()
        {
        }

        public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural)
        {
            if (!(document.GetElement(levelId) is Level))
                throw new ArgumentException("levelId is not a level of the document.");
            var wall = new Wall { Category = new Category(BuiltInCategory.OST_Walls), Name = "Wall" };
            wall.location = new LocationCurve(wall, curve);
            wall.SetParameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM, 200 / 304.8);
            wall.SetParameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM, 3000 / 304.8);
            wall.SetParameter(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT, structural ? 1 : 0);
            return document.AddElement(wall);
        }

        public double Width => ParameterValue(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);

        public override GeometryElement get_Geometry(Options options)
        {
            if (!(((LocationCurve)location).Curve is Line line) || !line.IsBound)
                return new GeometryElement(Enumerable.Empty<GeometryObject>());
            var solid = Solid.AlongLine(line.GetEndPoint(0), line.GetEndPoint(1), Width, 0,
                ParameterValue(BuiltInParameter.WALL_USER_HEIGHT_PARAM));
            return new GeometryElement(new GeometryObject[] { solid });
        }
    }

    public class Family : Element
    {
        public Family(Document document, string name, BuiltInCategory category)
        {
            Name = name;
            FamilyCategory = new Category(category);
            document.AddElement(this);
            document.AddElement(new FamilySymbol(this) { Name = name });
        }

        internal Category FamilyCategory { get; }

        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }

    public class FamilySymbol : ElementType
    {
        internal FamilySymbol(Family family)
        {
            Family = family;
            Category = family.FamilyCategory;
        }

        public Family Family { get; }

        public bool IsActive { get; private set; }

        public void Activate() => IsActive = true;

        internal override bool DependsOn(Element other) => other == Family;
    }

    // A point-based instance: its transform has the origin at the location point and follows
    // rotations. Pipe-fitting and sprinkler instances have an MEPModel, which starts without
    // connectors. Stand-in families have no geometry of their own, so an instance's geometry is
    // one GeometryInstance of an empty symbol geometry.
    public class FamilyInstance : Element
    {
        private Transform transform;

        internal FamilyInstance(FamilySymbol symbol, XYZ location)
        {
            Symbol = symbol;
            Category = symbol.Category;
            Name = symbol.Name;
            transform = Transform.Identity;
            transform.Origin = location;
            var category = (BuiltInCategory)Category.Id.IntegerValue;
            if (category == BuiltInCategory.OST_PipeFitting || category == BuiltInCategory.OST_Sprinklers)
                MEPModel = new MEPModel();
        }

        public FamilySymbol Symbol { get; }

        public MEPModel MEPModel { get; private set; }

        public override Location Location
        {
            get
            {
                var angle = Math.Atan2(transform.BasisX.Y, transform.BasisX.X);
                return new LocationPoint(transform.Origin, angle < 0 ? angle + 2 * Math.PI : angle);
            }
        }

        public Transform GetTransform() => new Transform(transform);

        public override GeometryElement get_Geometry(Options options) =>
            new GeometryElement(new GeometryObject[]
            {
                new GeometryInstance(new Transform(transform), new GeometryElement(Enumerable.Empty<GeometryObject>()))
            });

        internal override IEnumerable<Connector> OwnConnectors() =>
            MEPModel?.ConnectorManager.Connectors.Cast<Connector>() ?? Enumerable.Empty<Connector>();

        internal override bool DependsOn(Element other) => other == Symbol;

        internal override void TransformBy(Transform by)
        {
            transform = by.Multiply(transform);
            foreach (var connector in OwnConnectors())
                connector.Origin = by.OfPoint(connector.Origin);
        }

        // The copy's connectors are new and unconnected.
        internal override Element CopyMoved(XYZ translation)
        {
            var copy = (FamilyInstance)base.CopyMoved(translation);
            copy.transform = new Transform(transform) { Origin = transform.Origin + translation };
            if (MEPModel != null)
            {
                copy.MEPModel = new MEPModel();
                foreach (var c in OwnConnectors())
                    copy.MEPModel.ConnectorManager.Connectors.Insert(new Connector(copy, c.Origin + translation, c.Domain, c.ConnectorType));
            }
            return copy;
        }
    }

    public class RevitLinkInstance : Element
    {
        private Transform transform;
        private Document linkDocument;

        private RevitLinkInstance()
        {
        }

        // Places the linked document in the host with the given transform.
        public static RevitLinkInstance Create(Document host, Document linked, Transform transform)
        {
            var link = new RevitLinkInstance { transform = new Transform(transform), linkDocument = linked, Name = "Link" };
            return host.AddElement(link);
        }

        public Transform GetTransform() => new Transform(transform);

        public Document GetLinkDocument() => linkDocument;
    }

    public static class ElementTransformUtils
    {
        // Elements with a location line or point can be copied.
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementId, XYZ translation)
        {
            var element = document.GetElement(elementId) ?? throw new ArgumentException("elementId is not an element of the document.");
            if (!(element.Location is LocationCurve) && !(element.Location is LocationPoint))
                throw new ArgumentException("The element cannot be copied.");
            var copy = document.AddElement(element.CopyMoved(translation));
            return new List<ElementId> { copy.Id };
        }

        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            var element = document.GetElement(elementId) ?? throw new ArgumentException("elementId is not an element of the document.");
            element.TransformBy(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
        }
    }

    // The document keeps which elements each cutting instance cuts.
    public static class InstanceVoidCutUtils
    {
        public static void AddInstanceVoidCut(Document document, Element element, Element cuttingInstance)
        {
            if (document.GetElement(element.Id) != element || document.GetElement(cuttingInstance.Id) != cuttingInstance)
                throw new ArgumentException("Both elements must belong to the document.");
            document.AddVoidCut(cuttingInstance.Id, element.Id);
        }

        public static ICollection<ElementId> GetElementsBeingCut(Element element) =>
            element.Document == null ? new List<ElementId>() : element.Document.GetCut(element.Id);
    }
}
