/*
 * Takes a snapshot of how one filter is applied in a view (name, id, visibility, transparency and
 * projection line colour) into bindable properties for display. Everything is read once in the
 * constructor; later changes in the view are not picked up, and setting a property only notifies
 * bindings without writing anything back to Revit.
 */
using Autodesk.Revit.DB;
using Prism.Mvvm;

namespace EllaNia.Data
{
    public class ViewFilterData : BindableBase
    {
        public ViewFilterData(View activeView, FilterElement filter)
        {
            this.FilterName = filter.Name;
            // Only the integer form of the id is kept, so getting the element back means building
            // a new ElementId from this number.
            this.ElemId = filter.Id.IntegerValue;
            this.FilterVisible = activeView.GetFilterVisibility(filter.Id);
            // Always false here; marking a filter as coming from a linked document is left to the
            // caller after construction.
            this.BelongToLinkDoc = false;
            OverrideGraphicSettings ogs = activeView.GetFilterOverrides(filter.Id);
            Autodesk.Revit.DB.Color color = ogs.ProjectionLineColor;
            this.Transparency = ogs.Transparency;
            // Only a valid colour's channels are copied; an override without a projection line
            // colour takes the fixed fallback below.
            if (color.IsValid)
            {
                this.Color = new byte[] { color.Red, color.Green, color.Blue };
            }
            else
            {
                // The fallback has four bytes while a valid colour gives three, so code reading
                // Color should check its Length rather than assume either size.
                this.Color = new byte[] { 255, 255, 255, 0 };
            }
        }
        private int _ElemId;

        private bool _BelongToLinkDoc;

        private string _FilterName;

        private bool _FilterVisible;

        private byte[] _Color;

        private int _Transparency;
        public int ElemId
        {
            get
            {
                return _ElemId;
            }
            set
            {
                _ElemId = value;
                RaisePropertyChanged("ElemId");
            }
        }
        public bool BelongToLinkDoc
        {
            get
            {
                return _BelongToLinkDoc;
            }
            set
            {
                _BelongToLinkDoc = value;
                RaisePropertyChanged("BelongToLinkDoc");
            }
        }
        public string FilterName
        {
            get
            {
                return _FilterName;
            }
            set
            {
                _FilterName = value;
                RaisePropertyChanged("FilterName");
            }
        }
        public bool FilterVisible
        {
            get
            {
                return _FilterVisible;
            }
            set
            {
                _FilterVisible = value;
                RaisePropertyChanged("FilterVisible");
            }
        }
        public byte[] Color
        {
            get
            {
                return _Color;
            }
            set
            {
                _Color = value;
                RaisePropertyChanged("Color");
            }
        }
        public int Transparency
        {
            get
            {
                return _Transparency;
            }
            set
            {
                _Transparency = value;
                RaisePropertyChanged("Transparency");
            }
        }

    }
}
