/*
 * Checks, through reflection, that AutoOpeningViewModel picks a round opening diameter and a
 * rectangular width and height for a pipe size from its row tables, on an object made without
 * running its constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using EllaNia.ViewModels;
using Xunit;

namespace EllaNia.Tests
{
    public class AutoOpeningSizeTableTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        // Each pipe takes the first row not smaller than it, whatever the table's order; a pipe
        // larger than every row keeps its own size.
        [Theory]
        [InlineData(88.9, 200)]
        [InlineData(100, 200)]
        [InlineData(450.5, 451)]
        public void OpeningSizeIsTheFirstRowNotSmallerThanThePipe(double pipeMm, int openingMm)
        {
            var vm = (AutoOpeningViewModel)RuntimeHelpers.GetUninitializedObject(typeof(AutoOpeningViewModel));
            // With these rows, 88.9 mm first fits the 100 row and gets 200, while 450.5 mm fits no
            // row and is expected back as 451.
            typeof(AutoOpeningViewModel).GetField("RoundOpenSizeDict", Any).SetValue(vm, new List<string> { "200|300", "40|100", "300|400", "100|200" });
            vm.RectOpenSizeDict = new List<string> { "200|300|300", "40|100|100", "300|400|400", "100|200|200" };
            // Sizes go in as feet and results are turned back into mm, rounded to six places so
            // floating error does not fail the equality.
            object Call(string name) => typeof(AutoOpeningViewModel).GetMethod(name, Any).Invoke(vm, new object[] { pipeMm / 304.8 });

            Assert.Equal(openingMm, Math.Round((double)Call("GetPipeOpeningDiameter_Round") * 304.8, 6));
            var rect = (Tuple<double, double>)Call("GetPipeOpeningWidthAndHeight_Rect");
            Assert.Equal((openingMm, openingMm), (Math.Round(rect.Item1 * 304.8, 6), Math.Round(rect.Item2 * 304.8, 6)));
        }
    }
}
