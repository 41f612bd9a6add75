// Replaces the maker's BGYCommon library (its source is not available); written from its callers in EllaNia.
// ViewTypeJudger and ViewSkippingPlugin: the check of the current view's type every command starts with.
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace BGYCommon
{
	public static class ViewTypeJudger
	{
		// The view types that can be judged, with the Chinese names the callers use.
		private static readonly KeyValuePair<ViewType, string>[] TypeNames =
		{
			new KeyValuePair<ViewType, string>(ViewType.FloorPlan, "楼层平面"),
			new KeyValuePair<ViewType, string>(ViewType.CeilingPlan, "天花板平面"),
			new KeyValuePair<ViewType, string>(ViewType.EngineeringPlan, "结构平面"),
			new KeyValuePair<ViewType, string>(ViewType.AreaPlan, "面积平面"),
			new KeyValuePair<ViewType, string>(ViewType.Elevation, "立面"),
			new KeyValuePair<ViewType, string>(ViewType.Section, "剖面"),
			new KeyValuePair<ViewType, string>(ViewType.Detail, "详图"),
			new KeyValuePair<ViewType, string>(ViewType.ThreeD, "三维视图"),
			new KeyValuePair<ViewType, string>(ViewType.DraftingView, "绘图视图"),
			new KeyValuePair<ViewType, string>(ViewType.Legend, "图例"),
			new KeyValuePair<ViewType, string>(ViewType.Schedule, "明细表"),
			new KeyValuePair<ViewType, string>(ViewType.DrawingSheet, "图纸")
		};

		/// <summary>
		/// viewTypeNames lists the view types a command works in, by Chinese name, joined by '、'.
		/// Returns the names of the other known view types (the unconsidered ones).
		/// gotErrViewType is true when the type of the given view cannot be judged: there is no view,
		/// or its type is not one of the known ones.
		/// </summary>
		public static List<string> IsInViewTypes(View view, string viewTypeNames, out bool gotErrViewType)
		{
			var considered = new HashSet<string>();
			if (viewTypeNames != null)
			{
				foreach (var name in viewTypeNames.Split('、'))
				{
					var trimmed = name.Trim();
					if (trimmed.Length > 0) considered.Add(trimmed);
				}
			}

			var unconsidered = new List<string>();
			foreach (var pair in TypeNames)
			{
				if (!considered.Contains(pair.Value)) unconsidered.Add(pair.Value);
			}

			gotErrViewType = view == null || GetTypeName(view.ViewType) == null;
			return unconsidered;
		}

		/// <summary>The Chinese name of a view type, or null for a type that cannot be judged.</summary>
		internal static string GetTypeName(ViewType viewType)
		{
			foreach (var pair in TypeNames)
			{
				if (pair.Key == viewType) return pair.Value;
			}
			return null;
		}
	}

	/// <summary>
	/// Stops a command started in a view whose type is among the unconsidered ones.
	/// </summary>
	public class ViewSkippingPlugin
	{
		private readonly List<string> unconsideredTypes;

		public ViewSkippingPlugin(List<string> unconsideredTypes)
		{
			this.unconsideredTypes = unconsideredTypes ?? new List<string>();
		}

		/// <summary>
		/// False, after telling the user, when the command's view is of an unconsidered type;
		/// true otherwise.
		/// </summary>
		public bool Executed(ExternalCommandData data)
		{
			var view = data?.View;
			if (view == null) return true;
			var typeName = ViewTypeJudger.GetTypeName(view.ViewType);
			if (typeName == null || !unconsideredTypes.Contains(typeName)) return true;
			new Dialog("当前视图类型为“" + typeName + "”，本命令不支持此类视图。", "提示").ShowDialog();
			return false;
		}
	}
}
