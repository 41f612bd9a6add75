// Stand-in for Autodesk's Revit API (RevitAPI.dll): views, view family types, plan view ranges,
// view filters with their graphic overrides, colours and fill patterns of Autodesk.Revit.DB.
// A view keeps the filters applied to it in order, each with its visibility (true when added)
// and its OverrideGraphicSettings (none until set). Title is the view's name.
// Stand-in-only members: none.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Revit's ViewType has more members than these, such as Walkthrough and Rendering.
    /// </summary>
    public enum ViewType
    {
        Undefined,
        FloorPlan,
        CeilingPlan,
        Elevation,
        ThreeD,
        Schedule,
        DrawingSheet,
        DraftingView,
        Legend,
        EngineeringPlan,
        AreaPlan,
        Section,
        Detail
    }

    /// <summary>
    /// Revit's ViewFamily has more members than these three, such as ThreeDimensional, Elevation
    /// and CeilingPlan.
    /// </summary>
    public enum ViewFamily
    {
        Section,
        FloorPlan,
        Drafting
    }

    /// <summary>
    /// Revit's ViewDetailLevel also has an Undefined member, which this stub lacks.
    /// </summary>
    public enum ViewDetailLevel
    {
        Coarse,
        Medium,
        Fine
    }

    /// <summary>
    /// Revit's DisplayStyle has more members than these, such as ShadingWithEdges and Realistic.
    /// </summary>
    public enum DisplayStyle
    {
        Wireframe,
        HLR,
        Shading
    }

    public enum PlanViewPlane
    {
        TopClipPlane,
        CutPlane,
        BottomClipPlane,
        ViewDepth
    }

    public class ViewFamilyType : ElementType
    {
        internal ViewFamilyType(ViewFamily viewFamily)
        {
            ViewFamily = viewFamily;
        }

        public ViewFamily ViewFamily { get; }
    }

    public class View : Element
    {
        private readonly List<FilterEntry> filters = new List<FilterEntry>();
        private BoundingBoxXYZ cropBox;

        internal View(ViewType viewType)
        {
            ViewType = viewType;
            Category = new Category(BuiltInCategory.OST_Views);
        }

        /// <summary>
        /// Revit's Title also names the kind of view, as in "Floor Plan: Level 1", while this stub
        /// gives the bare name.
        /// </summary>
        public string Title => Name;

        public ViewType ViewType { get; }

        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;

        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Coarse;

        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.HLR;

        // A copy each way; null for a view that has none.
        public BoundingBoxXYZ CropBox
        {
            get => cropBox?.Copy();
            set => cropBox = value?.Copy();
        }

        // Schedules and sheets draw no model graphics to override.
        public bool AreGraphicsOverridesAllowed() => ViewType != ViewType.Schedule && ViewType != ViewType.DrawingSheet;

        public ICollection<ElementId> GetFilters() => filters.Select(f => f.FilterId).ToList();

        public void AddFilter(ElementId filterElementId)
        {
            if (!(Document.GetElement(filterElementId) is FilterElement))
                throw new ArgumentException("filterElementId is not a filter of the document.");
            if (Find(filterElementId) != null)
                throw new ArgumentException("The filter is already applied to the view.");
            filters.Add(new FilterEntry { FilterId = filterElementId });
        }

        public bool GetFilterVisibility(ElementId filterElementId) => Applied(filterElementId).Visible;

        public void SetFilterVisibility(ElementId filterElementId, bool visibility) =>
            Applied(filterElementId).Visible = visibility;

        // A copy: changing it changes the view only through SetFilterOverrides.
        public OverrideGraphicSettings GetFilterOverrides(ElementId filterElementId) =>
            new OverrideGraphicSettings(Applied(filterElementId).Overrides);

        public void SetFilterOverrides(ElementId filterElementId, OverrideGraphicSettings overrideGraphicSettings) =>
            Applied(filterElementId).Overrides = new OverrideGraphicSettings(overrideGraphicSettings);

        public void RemoveFilter(ElementId filterElementId) => filters.Remove(Applied(filterElementId));

        // Removes the filter if applied and returns how to put it back, else null.
        internal Action DropFilter(ElementId filterElementId)
        {
            var entry = Find(filterElementId);
            if (entry == null)
                return null;
            var index = filters.IndexOf(entry);
            filters.RemoveAt(index);
            return () => filters.Insert(Math.Min(index, filters.Count), entry);
        }

        private FilterEntry Find(ElementId filterElementId) => filters.FirstOrDefault(f => f.FilterId == filterElementId);

        private FilterEntry Applied(ElementId filterElementId) =>
            Find(filterElementId) ?? throw new ArgumentException("The filter is not applied to the view.");

        // A plain name for a new view: baseName, or baseName followed by a number when taken.
        internal static string NewName(Document document, string baseName, bool alwaysNumber)
        {
            var taken = new HashSet<string>(document.Elements.OfType<View>().Select(v => v.Name));
            if (!alwaysNumber && !taken.Contains(baseName))
                return baseName;
            var n = 1;
            while (taken.Contains(baseName + " " + n))
                n++;
            return baseName + " " + n;
        }

        private class FilterEntry
        {
            public ElementId FilterId;
            public bool Visible = true;
            public OverrideGraphicSettings Overrides = new OverrideGraphicSettings();
        }
    }

    // A new plan has every plane on its level, offsets: top 2300 mm, cut 1200 mm, bottom 0,
    // view depth 0.
    public class ViewPlan : View
    {
        private PlanViewRange viewRange;

        private ViewPlan(Level level) : base(ViewType.FloorPlan)
        {
            GenLevel = level;
            viewRange = new PlanViewRange(level.Id);
        }

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType type) || type.ViewFamily != ViewFamily.FloorPlan)
                throw new ArgumentException("viewFamilyTypeId is not a floor plan view family type.");
            if (!(document.GetElement(levelId) is Level level))
                throw new ArgumentException("levelId is not a level of the document.");
            return document.AddElement(new ViewPlan(level) { Name = NewName(document, level.Name, false) });
        }

        public Level GenLevel { get; }

        public PlanViewRange GetViewRange() => viewRange.Copy();

        public void SetViewRange(PlanViewRange newViewRange) => viewRange = newViewRange.Copy();

        internal override bool DependsOn(Element other) => other == GenLevel;
    }

    public class PlanViewRange
    {
        private readonly Dictionary<PlanViewPlane, ElementId> levelIds = new Dictionary<PlanViewPlane, ElementId>();
        private readonly Dictionary<PlanViewPlane, double> offsets = new Dictionary<PlanViewPlane, double>();

        private PlanViewRange()
        {
        }

        internal PlanViewRange(ElementId levelId)
        {
            foreach (PlanViewPlane plane in Enum.GetValues(typeof(PlanViewPlane)))
                levelIds[plane] = levelId;
            offsets[PlanViewPlane.TopClipPlane] = 2300 / 304.8;
            offsets[PlanViewPlane.CutPlane] = 1200 / 304.8;
            offsets[PlanViewPlane.BottomClipPlane] = 0;
            offsets[PlanViewPlane.ViewDepth] = 0;
        }

        public ElementId GetLevelId(PlanViewPlane planViewPlane) => levelIds[planViewPlane];

        public void SetLevelId(PlanViewPlane planViewPlane, ElementId levelId) => levelIds[planViewPlane] = levelId;

        public double GetOffset(PlanViewPlane planViewPlane) => offsets[planViewPlane];

        public void SetOffset(PlanViewPlane planViewPlane, double offset) => offsets[planViewPlane] = offset;

        internal PlanViewRange Copy()
        {
            var copy = new PlanViewRange();
            foreach (var pair in levelIds)
                copy.levelIds[pair.Key] = pair.Value;
            foreach (var pair in offsets)
                copy.offsets[pair.Key] = pair.Value;
            return copy;
        }
    }

    public class ViewSection : View
    {
        private ViewSection() : base(ViewType.Section)
        {
        }

        // Keeps a copy of the box, with its transform, as the view's CropBox. The box must not be
        // empty and its transform must be orthonormal and right-handed.
        public static ViewSection CreateSection(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox)
        {
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType type) || type.ViewFamily != ViewFamily.Section)
                throw new ArgumentException("viewFamilyTypeId is not a section view family type.");
            if (!(sectionBox.Min.X < sectionBox.Max.X && sectionBox.Min.Y < sectionBox.Max.Y && sectionBox.Min.Z < sectionBox.Max.Z))
                throw new ArgumentException("The section box is empty.");
            if (!sectionBox.Transform.IsConformal)
                throw new ArgumentException("The transform of the section box is not conformal.");
            var section = new ViewSection { Name = NewName(document, "Section", true), CropBox = sectionBox };
            return document.AddElement(section);
        }
    }

    public class ViewDrafting : View
    {
        private ViewDrafting() : base(ViewType.DraftingView)
        {
        }

        public static ViewDrafting Create(Document document, ElementId viewFamilyTypeId)
        {
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType type) || type.ViewFamily != ViewFamily.Drafting)
                throw new ArgumentException("viewFamilyTypeId is not a drafting view family type.");
            return document.AddElement(new ViewDrafting { Name = NewName(document, "Drafting View", true) });
        }
    }

    public class Rectangle
    {
        public Rectangle(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }

    public class FilterElement : Element
    {
        internal FilterElement()
        {
        }
    }

    public class ParameterFilterElement : FilterElement
    {
        private ParameterFilterElement()
        {
        }

        // The name must not be used by another filter of the document.
        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories)
        {
            if (string.IsNullOrEmpty(name) || document.Elements.OfType<FilterElement>().Any(f => f.Name == name))
                throw new ArgumentException("The filter name is empty or already in use.");
            // This stub ignores the categories argument: Revit's filter keeps the categories and
            // returns them from GetCategories, which this class does not have.
            var filter = new ParameterFilterElement { Name = name };
            return document.AddElement(filter);
        }
    }

    // A new one overrides nothing: invalid colours, no pattern, transparency 0.
    public class OverrideGraphicSettings
    {
        public OverrideGraphicSettings()
        {
        }

        internal OverrideGraphicSettings(OverrideGraphicSettings other)
        {
            ProjectionLineColor = other.ProjectionLineColor;
            SurfaceForegroundPatternColor = other.SurfaceForegroundPatternColor;
            SurfaceForegroundPatternId = other.SurfaceForegroundPatternId;
            Transparency = other.Transparency;
        }

        public Color ProjectionLineColor { get; private set; } = Color.InvalidColorValue;

        public Color SurfaceForegroundPatternColor { get; private set; } = Color.InvalidColorValue;

        public ElementId SurfaceForegroundPatternId { get; private set; } = ElementId.InvalidElementId;

        public int Transparency { get; private set; }

        public OverrideGraphicSettings SetProjectionLineColor(Color color)
        {
            ProjectionLineColor = color;
            return this;
        }

        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color)
        {
            SurfaceForegroundPatternColor = color;
            return this;
        }

        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId fillPatternId)
        {
            SurfaceForegroundPatternId = fillPatternId;
            return this;
        }

        // 0 to 100.
        public OverrideGraphicSettings SetSurfaceTransparency(int transparency)
        {
            if (transparency < 0 || transparency > 100)
                throw new ArgumentOutOfRangeException(nameof(transparency));
            Transparency = transparency;
            return this;
        }
    }

    public class Color
    {
        private readonly byte red;
        private readonly byte green;
        private readonly byte blue;

        public Color(byte red, byte green, byte blue)
        {
            this.red = red;
            this.green = green;
            this.blue = blue;
            IsValid = true;
        }

        private Color()
        {
        }

        // A new colour that is not valid: "no colour override".
        public static Color InvalidColorValue => new Color();

        public bool IsValid { get; }

        public byte Red => IsValid ? red : throw new InvalidOperationException("The color is not valid.");

        public byte Green => IsValid ? green : throw new InvalidOperationException("The color is not valid.");

        public byte Blue => IsValid ? blue : throw new InvalidOperationException("The color is not valid.");
    }

    public class FillPatternElement : Element
    {
        private readonly bool isSolidFill;

        internal FillPatternElement(bool isSolidFill)
        {
            this.isSolidFill = isSolidFill;
        }

        public FillPattern GetFillPattern() => new FillPattern(isSolidFill);
    }

    public class FillPattern
    {
        internal FillPattern(bool isSolidFill)
        {
            IsSolidFill = isSolidFill;
        }

        public bool IsSolidFill { get; }
    }
}
