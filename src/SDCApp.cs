using Autodesk.Revit.UI;

namespace BZLSDCApp
{
	/// <summary>
	/// The add-in's application. Revit calls OnStartup once when it loads EllaNia.addin; the
	/// UIControlledApplication is kept so that panels can follow view switches.
	/// </summary>
	public class SDCApp : IExternalApplication
	{
		public static UIControlledApplication SDC_Application;

		public Result OnStartup(UIControlledApplication application)
		{
			SDC_Application = application;
			return Result.Succeeded;
		}

		public Result OnShutdown(UIControlledApplication application)
		{
			SDC_Application = null;
			return Result.Succeeded;
		}
	}
}
