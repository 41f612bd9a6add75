// The example host: does Revit's part so that the add-in can be started here. It loads the
// add-in through its manifest, builds a small document on the Revit stand-in, queues the user's
// pick, runs the named command as Revit does and prints what came back.
// Start: dotnet run --project examples/RevitHost -- CmdParallelSection 0,0,10 20,5,10
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        /// <summary>
        /// args[0] names the command, and args[1] and args[2], when both are given, are the pipe's
        /// end points written as x,y,z. Returns 0 after a full run and 1 when no command matches or
        /// anything throws.
        /// </summary>
        public static int Main(string[] args)
        {
            try
            {
                // The manifest and every Assembly path inside it are resolved against this folder.
                var dir = AppContext.BaseDirectory;
                var manifest = XDocument.Load(Path.Combine(dir, "EllaNia.addin"));
                var addIns = manifest.Root.Elements("AddIn").ToList();

                // A document with a level at 0, its floor plan active, and one pipe of 100 mm.
                var doc = new Document();
                ViewPlan plan;
                Pipe pipe = null;
                using (var trans = new Transaction(doc, "host model"))
                {
                    trans.Start();
                    var level = Level.Create(doc, 0);
                    // First throws when the document has no floor-plan family type. The catch
                    // below then prints the exception and returns 1.
                    var planType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                        .First(v => v.ViewFamily == ViewFamily.FloorPlan);
                    plan = ViewPlan.Create(doc, planType.Id, level.Id);
                    // With fewer than three arguments no pipe is made and no pick is queued, so
                    // the command runs without a picked element.
                    if (args.Length >= 3)
                    {
                        pipe = Pipe.Create(doc, ElementId.InvalidElementId, ElementId.InvalidElementId, level.Id,
                            ParsePoint(args[1]), ParsePoint(args[2]));
                        // Revit keeps lengths in feet, so 100 / 304.8 is 100 mm, about 0.328 ft.
                        pipe.get_Parameter(BuiltInParameter.RBS_PIPE_OUTER_DIAMETER).Set(100 / 304.8);
                    }
                    trans.Commit();
                }
                var uidoc = new UIDocument(doc);
                uidoc.ActiveView = plan;
                var uiapp = new UIApplication(uidoc);
                // The pick is queued before Execute, so it is already waiting when the command
                // asks the selection for one.
                if (pipe != null) uidoc.Selection.QueuePick(new Reference(pipe));

                // Revit starts every Application entry of the manifest.
                var controlled = new UIControlledApplication(uiapp);
                // Applications start in manifest order before the command runs, so state they set
                // on startup, such as SDCApp's static field, is in place for the command.
                foreach (var entry in addIns.Where(a => (string)a.Attribute("Type") == "Application"))
                    ((IExternalApplication)Create(dir, entry)).OnStartup(controlled);

                var name = args.Length > 0 ? args[0] : "";
                // Only the last dot-separated segment of FullClassName is compared, so
                // Ns.CmdParallelSection answers to CmdParallelSection. The namespace is ignored,
                // and the first matching entry wins.
                var command = addIns.FirstOrDefault(a => (string)a.Attribute("Type") == "Command"
                    && ((string)a.Element("FullClassName")).Split('.').Last() == name);
                if (command == null)
                {
                    Console.WriteLine("No command named " + name + " in EllaNia.addin.");
                    return 1;
                }
                string message = null;
                var result = ((IExternalCommand)Create(dir, command)).Execute(new ExternalCommandData(uiapp), ref message, new ElementSet());
                // Runs the work that was queued through ExternalEvent during Execute, so its
                // changes show in the view printed below.
                ExternalEvent.RunQueued(uiapp);

                Console.WriteLine("Result: " + result);
                // The view is read after the command, which may have made another view active.
                var view = uidoc.ActiveView;
                Console.WriteLine("Active view: " + view.Name + " (" + view.ViewType + ")");
                var box = view.CropBox;
                if (box != null)
                {
                    Console.WriteLine("Box Min: " + Format(box.Min) + " Max: " + Format(box.Max));
                    Console.WriteLine("Origin: " + Format(box.Transform.Origin));
                    Console.WriteLine("BasisX: " + Format(box.Transform.BasisX) + " BasisY: " + Format(box.Transform.BasisY)
                        + " BasisZ: " + Format(box.Transform.BasisZ));
                }
                foreach (var text in TaskDialog.Shown)
                    Console.WriteLine("Dialog: " + text);

                // Create loads a fresh instance here, so OnShutdown reaches a different object
                // from the one whose OnStartup ran. Only static state carries over between the two
                // calls.
                foreach (var entry in addIns.Where(a => (string)a.Attribute("Type") == "Application"))
                    ((IExternalApplication)Create(dir, entry)).OnShutdown(controlled);
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.GetType().FullName + ": " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// A class name that the assembly lacks gives null. The call Main then makes on that null
        /// throws NullReferenceException, which Main catches.
        /// </summary>
        private static object Create(string dir, XElement addIn)
        {
            var assembly = Assembly.LoadFrom(Path.Combine(dir, (string)addIn.Element("Assembly")));
            return assembly.CreateInstance((string)addIn.Element("FullClassName"));
        }

        private static XYZ ParsePoint(string text)
        {
            // The invariant culture makes '.' the decimal point, so "0,0,10" gives (0, 0, 10).
            // Fewer than three parts throw IndexOutOfRangeException, and any parts past the third
            // are ignored.
            var v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new XYZ(v[0], v[1], v[2]);
        }

        /// <summary>
        /// Adding 0.0 turns -0.0 into 0.0, so no coordinate prints as -0. The format 0.### keeps up
        /// to three decimals: 1.23456 prints as 1.235 and 2 prints as 2.
        /// </summary>
        private static string Format(XYZ p) =>
            string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", p.X + 0.0, p.Y + 0.0, p.Z + 0.0);
    }
}
