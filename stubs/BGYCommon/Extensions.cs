// Replaces the maker's BGYCommon library (its source is not available); written from its callers in EllaNia.
// Extension methods EllaNia calls on Revit and .NET types: solids of an element, transforms,
// solid intersection, small vector helpers, and a few collection helpers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;

namespace BGYCommon
{
	public static class Extensions
	{
		/// <summary>
		/// The solids with a volume in the element's geometry, including those inside family
		/// instances (in the element's coordinates).
		/// </summary>
		public static IEnumerable<Solid> GetSolids(this Element element)
		{
			var solids = new List<Solid>();
			var geometry = element.get_Geometry(new Options());
			if (geometry != null) CollectSolids(geometry, solids);
			return solids;
		}

		private static void CollectSolids(GeometryElement geometry, List<Solid> solids)
		{
			foreach (GeometryObject geometryObject in geometry)
			{
				if (geometryObject is Solid solid)
				{
					if (solid.Volume > 0) solids.Add(solid);
				}
				else if (geometryObject is GeometryInstance instance)
				{
					var instanceGeometry = instance.GetInstanceGeometry();
					if (instanceGeometry != null) CollectSolids(instanceGeometry, solids);
				}
			}
		}

		/// <summary>Copies of the solids moved by the transform.</summary>
		public static IEnumerable<Solid> ApplyTransform(this IEnumerable<Solid> solids, Transform transform)
		{
			return solids.Select(solid => SolidUtils.CreateTransformed(solid, transform)).ToList();
		}

		/// <summary>
		/// Turns the instance about the vertical line through point so that its X axis follows the
		/// transform's BasisX, both taken in the horizontal plane. Nothing turns when either axis is
		/// vertical. Changes the document, so it runs inside a transaction.
		/// </summary>
		public static void ApplyTransform(this FamilyInstance instance, Transform transform, XYZ point)
		{
			var currentX = instance.GetTransform().BasisX;
			var current = new XYZ(currentX.X, currentX.Y, 0);
			var target = new XYZ(transform.BasisX.X, transform.BasisX.Y, 0);
			if (current.DotProduct(current) < 1e-18 || target.DotProduct(target) < 1e-18) return;

			var angle = current.AngleOnPlaneTo(target, XYZ.BasisZ);
			if (angle < 1e-9 || angle > 2 * Math.PI - 1e-9) return;

			var axis = Line.CreateUnbound(point, XYZ.BasisZ);
			ElementTransformUtils.RotateElement(instance.Document, instance.Id, axis, angle);
		}

		/// <summary>The common part of two solids; null when they do not overlap or the operation fails.</summary>
		public static Solid Intersect(this Solid first, Solid second)
		{
			if (first == null || second == null) return null;
			Solid result;
			try
			{
				result = BooleanOperationsUtils.ExecuteBooleanOperation(first, second, BooleanOperationsType.Intersect);
			}
			catch (Exception)
			{
				return null;
			}
			if (result == null || result.Volume <= 0) return null;
			return result;
		}

		/// <summary>True for a solid that has faces and a volume.</summary>
		public static bool IsValid(this Solid solid)
		{
			return solid != null && solid.Faces.Size > 0 && solid.Volume > 0;
		}

		/// <summary>The point halfway between the curve's two end points.</summary>
		public static XYZ GetMidpoint(this Curve curve)
		{
			return (curve.GetEndPoint(0) + curve.GetEndPoint(1)) / 2;
		}

		/// <summary>The distance from one point to another measured along the direction.</summary>
		public static double DistanceOnVector(this XYZ from, XYZ to, XYZ direction)
		{
			return (to - from).DotProduct(direction.Normalize());
		}

		/// <summary>
		/// True when the two vectors point the same or the opposite way: one minus the absolute
		/// cosine of their angle is at most tolerance.
		/// </summary>
		public static bool IsParallelTo(this XYZ first, XYZ second, double tolerance)
		{
			var cosine = Math.Abs(first.Normalize().DotProduct(second.Normalize()));
			return 1 - cosine <= tolerance;
		}

		/// <summary>True for a round duct, one with a diameter parameter.</summary>
		public static bool IsRound(this Duct duct)
		{
			return duct.get_Parameter(BuiltInParameter.RBS_CURVE_DIAMETER_PARAM) != null;
		}

		/// <summary>The nearest whole number; halves go away from zero.</summary>
		public static double Round(this double value)
		{
			return Math.Round(value, MidpointRounding.AwayFromZero);
		}

		/// <summary>The index of the first item the predicate accepts, or -1 when there is none.</summary>
		public static int FirstIndex<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			var index = 0;
			foreach (var item in source)
			{
				if (predicate(item)) return index;
				index++;
			}
			return -1;
		}

		/// <summary>Removes each of the items from the list (its first occurrence).</summary>
		public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
		{
			foreach (var item in items.ToList())
			{
				list.Remove(item);
			}
		}

		/// <summary>Adds each of the items to the collection, in order.</summary>
		public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
		{
			foreach (var item in items.ToList())
			{
				collection.Add(item);
			}
		}
	}
}
