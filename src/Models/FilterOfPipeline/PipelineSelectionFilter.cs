using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace EllaNia.Models.FilterOfPipeline
{
    /// <summary>
    /// Admits MEP curves (pipes, ducts, cable trays, conduits) with a straight location line.
    /// Vertical ones are admitted only when allowVertical is set.
    /// </summary>
    public class PipelineSelectionFilter : ISelectionFilter
    {
        private readonly bool _allowVertical;

        public PipelineSelectionFilter(bool allowVertical)
        {
            _allowVertical = allowVertical;
        }

        public bool AllowElement(Element elem)
        {
            if (!(elem is MEPCurve)) return false;
            var line = PipeLineTools.GetPipeLocLine(elem);
            if (line == null) return false;
            return _allowVertical || !line.Direction.IsAlmostEqualTo(XYZ.BasisZ) && !line.Direction.IsAlmostEqualTo(-XYZ.BasisZ);
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
