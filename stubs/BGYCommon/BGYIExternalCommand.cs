// Replaces the maker's BGYCommon library (its source is not available); written from its callers in EllaNia.
// BGYIExternalCommand is the base of the three commands: Revit calls Execute, which keeps the command
// data in cmdRvt and hands over to the command's MyExcute.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BGYCommon
{
	/// <summary>
	/// The command data a BGYIExternalCommand works with.
	/// </summary>
	public class CmdRvt
	{
		public CmdRvt(ExternalCommandData commandData)
		{
			M_CmdData = commandData;
			UiApp = commandData?.Application;
			View = commandData?.View;
		}

		/// <summary>The running Revit session (ExternalCommandData.Application).</summary>
		public UIApplication UiApp { get; }

		/// <summary>The view that was active when the command started (ExternalCommandData.View).</summary>
		public View View { get; }

		/// <summary>The command data Revit passed to Execute.</summary>
		public ExternalCommandData M_CmdData { get; }
	}

	/// <summary>
	/// An IExternalCommand whose work is done in MyExcute.
	/// </summary>
	public abstract class BGYIExternalCommand : IExternalCommand
	{
		protected CmdRvt cmdRvt;

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			cmdRvt = new CmdRvt(commandData);
			MyExcute();
			return Result.Succeeded;
		}

		public abstract void MyExcute();
	}
}
