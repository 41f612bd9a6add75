/*
 * Represents one editable row of a rectangular opening size table, pairing a pipe diameter with an
 * opening width and height, and turns the row's add, copy and delete commands into events that
 * hand the row itself to whoever owns the table. Only a change of pipe diameter is reported
 * through eventDataUpdate; width and height changes raise PropertyChanged alone.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;

namespace EllaNia.Data
{
    public class PipeOpeningSizeSetting_Rect : BindableBase
    {
        public event Action<PipeOpeningSizeSetting_Rect> eventDataUpdate;
        public event Action<PipeOpeningSizeSetting_Rect> eventAddRow;
        public event Action<PipeOpeningSizeSetting_Rect> eventCopyRow;
        public event Action<PipeOpeningSizeSetting_Rect> eventDeleteRow;

        private int _PipeDiameter;
        private int _OpeningWidth;
        private int _OpeningHeight;
        public DelegateCommand AddRowCmd { get; set; }
        public DelegateCommand CopyRowCmd { get; set; }
        public DelegateCommand DeleteRowCmd { get; set; }

        public PipeOpeningSizeSetting_Rect(int pipeDiameter, int openingWidth, int openingHeight)
        {
            // The properties are set before any handler can subscribe, so building a row raises
            // PropertyChanged only and never eventDataUpdate.
            this.PipeDiameter = pipeDiameter;
            this.OpeningWidth = openingWidth;
            this.OpeningHeight = openingHeight;
            // Each command does nothing when no handler is attached; the handler receives this row
            // so it can insert, copy or remove relative to it.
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
                // The field is written before the event, so a handler reading PipeDiameter sees
                // the new value; there is no equality check, so assigning the same number still
                // raises both notifications.
                _PipeDiameter = value;
                if (eventDataUpdate != null)
                    eventDataUpdate(this);
                RaisePropertyChanged("PipeDiameter");
            }
        }

        public int OpeningWidth
        {
            get => _OpeningWidth;
            set
            {
                _OpeningWidth = value;
                RaisePropertyChanged("OpeningWidth");
            }
        }

        public int OpeningHeight
        {
            get => _OpeningHeight;
            set
            {
                _OpeningHeight = value;
                RaisePropertyChanged("OpeningHeight");
            }
        }
    }
}
