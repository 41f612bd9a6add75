// Replaces the maker's BGYCommon library (its source is not available); written from its callers in EllaNia.
// SelFilter: builds Revit selection filters from functions and type lists, and combines them.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace BGYCommon
{
	public static class SelFilter
	{
		/// <summary>Admits the elements the function accepts; every reference passes.</summary>
		public static ISelectionFilter GetElementFilter(Func<Element, bool> allowElement)
		{
			return new ElementFilter(allowElement);
		}

		/// <summary>Admits the elements that are instances of any of the listed types; every reference passes.</summary>
		public static ISelectionFilter GetElementFilter(List<Type> allowedTypes)
		{
			return new TypeFilter(allowedTypes);
		}

		/// <summary>Admits every element, and the references (with their pick points) the function accepts.</summary>
		public static ISelectionFilter GetReferenceFilter(Func<Reference, XYZ, bool> allowReference)
		{
			return new ReferenceFilter(allowReference);
		}

		/// <summary>Admits what either filter admits; inverse turns the combined answer round.</summary>
		public static ISelectionFilter GetLogicalOrFilter(ISelectionFilter first, ISelectionFilter second, bool inverse)
		{
			return new LogicalFilter(first, second, false, inverse);
		}

		/// <summary>Admits what both filters admit; inverse turns the combined answer round.</summary>
		public static ISelectionFilter GetLogicalAndFilter(ISelectionFilter first, ISelectionFilter second, bool inverse)
		{
			return new LogicalFilter(first, second, true, inverse);
		}

		private class ElementFilter : ISelectionFilter
		{
			private readonly Func<Element, bool> allowElement;

			public ElementFilter(Func<Element, bool> allowElement)
			{
				this.allowElement = allowElement;
			}

			public bool AllowElement(Element elem)
			{
				return allowElement(elem);
			}

			public bool AllowReference(Reference reference, XYZ position)
			{
				return true;
			}
		}

		private class TypeFilter : ISelectionFilter
		{
			private readonly List<Type> allowedTypes;

			public TypeFilter(List<Type> allowedTypes)
			{
				this.allowedTypes = allowedTypes;
			}

			public bool AllowElement(Element elem)
			{
				foreach (var type in allowedTypes)
				{
					if (type.IsInstanceOfType(elem)) return true;
				}
				return false;
			}

			public bool AllowReference(Reference reference, XYZ position)
			{
				return true;
			}
		}

		private class ReferenceFilter : ISelectionFilter
		{
			private readonly Func<Reference, XYZ, bool> allowReference;

			public ReferenceFilter(Func<Reference, XYZ, bool> allowReference)
			{
				this.allowReference = allowReference;
			}

			public bool AllowElement(Element elem)
			{
				return true;
			}

			public bool AllowReference(Reference reference, XYZ position)
			{
				return allowReference(reference, position);
			}
		}

		private class LogicalFilter : ISelectionFilter
		{
			private readonly ISelectionFilter first;
			private readonly ISelectionFilter second;
			private readonly bool isAnd;
			private readonly bool inverse;

			public LogicalFilter(ISelectionFilter first, ISelectionFilter second, bool isAnd, bool inverse)
			{
				this.first = first;
				this.second = second;
				this.isAnd = isAnd;
				this.inverse = inverse;
			}

			public bool AllowElement(Element elem)
			{
				var result = isAnd
					? first.AllowElement(elem) && second.AllowElement(elem)
					: first.AllowElement(elem) || second.AllowElement(elem);
				return result != inverse;
			}

			public bool AllowReference(Reference reference, XYZ position)
			{
				var result = isAnd
					? first.AllowReference(reference, position) && second.AllowReference(reference, position)
					: first.AllowReference(reference, position) || second.AllowReference(reference, position);
				return result != inverse;
			}
		}
	}
}
