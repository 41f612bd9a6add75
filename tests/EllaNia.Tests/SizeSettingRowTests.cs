/*
 * Checks that the rectangular and round pipe-opening size rows raise their add, copy and delete
 * events when the matching commands execute, each passing the row itself. A handler records every
 * event as a tag plus its argument. After several property changes, exactly one "update" entry is
 * expected at the end of the list.
 */
using System.Collections.Generic;
using EllaNia.Data;
using Xunit;

namespace EllaNia.Tests
{
    public class SizeSettingRowTests
    {
        [Fact]
        public void RectRowRaisesItsEventsWithItself()
        {
            // Width, height and pipe diameter are all then set to values different from the
            // constructor's 100, 200 and 150.
            var row = new PipeOpeningSizeSetting_Rect(100, 200, 150);
            var seen = new List<(string, object)>();
            row.eventAddRow += r => seen.Add(("add", r));
            row.eventCopyRow += r => seen.Add(("copy", r));
            row.eventDeleteRow += r => seen.Add(("delete", r));
            row.eventDataUpdate += r => seen.Add(("update", r));

            row.AddRowCmd.Execute(null);
            row.CopyRowCmd.Execute(null);
            row.DeleteRowCmd.Execute(null);
            row.OpeningWidth = 250;
            row.OpeningHeight = 180;
            row.PipeDiameter = 125;

            // Tuple equality uses Equals on the row, so each entry must carry this same row
            // instance.
            Assert.Equal(new List<(string, object)> { ("add", row), ("copy", row), ("delete", row), ("update", row) }, seen);
        }

        [Fact]
        public void RoundRowRaisesItsEventsWithItself()
        {
            // The round row has only an opening diameter and a pipe diameter, both changed below
            // from 100 and 200.
            var row = new PipeOpeningSizeSetting_Round(100, 200);
            var seen = new List<(string, object)>();
            row.eventAddRow += r => seen.Add(("add", r));
            row.eventCopyRow += r => seen.Add(("copy", r));
            row.eventDeleteRow += r => seen.Add(("delete", r));
            row.eventDataUpdate += r => seen.Add(("update", r));

            row.AddRowCmd.Execute(null);
            row.CopyRowCmd.Execute(null);
            row.DeleteRowCmd.Execute(null);
            row.OpeningDiameter = 250;
            row.PipeDiameter = 125;

            Assert.Equal(new List<(string, object)> { ("add", row), ("copy", row), ("delete", row), ("update", row) }, seen);
        }
    }
}
