/*
 * One editable row of a round opening size table, mapping a pipe diameter to an opening diameter,
 * with the same event pattern as the rectangular row: the three commands raise events carrying
 * this row, and only PipeDiameter changes raise eventDataUpdate.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;

namespace EllaNia.Data
{
    public class PipeOpeningSizeSetting_Round : BindableBase
    {
        public event Action<PipeOpeningSizeSetting_Round> eventDataUpdate;
        public event Action<PipeOpeningSizeSetting_Round> eventAddRow;
        public event Action<PipeOpeningSizeSetting_Round> eventCopyRow;
        public event Action<PipeOpeningSizeSetting_Round> eventDeleteRow;

        private int _PipeDiameter;
        private int _OpeningDiameter;
        public DelegateCommand AddRowCmd { get; set; }
        public DelegateCommand CopyRowCmd { get; set; }
        public DelegateCommand DeleteRowCmd { get; set; }

        public PipeOpeningSizeSetting_Round(int pipeDiameter, int openingDiameter)
        {
            // Set before any subscriber can exist, so construction raises PropertyChanged only.
            this.PipeDiameter = pipeDiameter;
            this.OpeningDiameter = openingDiameter;
            // With no handler attached a command is a no-op; the handler gets this row as the
            // reference point.
            AddRowCmd = new DelegateCommand(() =>
            {
                if (eventAddRow != null)
                    eventAddRow(this);
            });
            CopyRowCmd = new DelegateCommand(() =>
            {
                if (eventCopyRow != null)
                    eventCopyRow(this);
            });
            DeleteRowCmd = new DelegateCommand(() =>
            {
                if (eventDeleteRow != null)
                    eventDeleteRow(this);
            });
        }
        public int PipeDiameter
        {
            get => _PipeDiameter;
            set
            {
                // The new value is stored before eventDataUpdate fires, and the same value
                // assigned again still notifies.
                _PipeDiameter = value;
                if (eventDataUpdate != null)
                    eventDataUpdate(this);
                RaisePropertyChanged("PipeDiameter");
            }
        }

        public int OpeningDiameter
        {
            get => _OpeningDiameter;
            set
            {
                _OpeningDiameter = value;
                RaisePropertyChanged("OpeningDiameter");
            }
        }
    }
}
