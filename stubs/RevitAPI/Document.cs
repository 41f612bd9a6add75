// Stand-in for Autodesk's Revit API (RevitAPI.dll): Document, Creation.Document, the element
// collector and its filters, Transaction and TransactionGroup.
// A Document holds its elements by id; ids are given in increasing order from 1000. A new
// Document holds what a project template gives: a ProjectInfo, ViewFamilyTypes for Section,
// FloorPlan and Drafting, a solid FillPatternElement, and a round and a rectangular DuctType.
// Stand-in-only members: the public constructor Document().
// Not modelled: Revit's rule that the model changes only inside a transaction (a host builds
// models freely). While a transaction or group is open the document records element creation
// and deletion; RollBack undoes those (a deleted element comes back with the view filter
// entries, connections and void cuts its deletion removed), not changes of values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        private readonly Dictionary<int, List<int>> voidCuts = new Dictionary<int, List<int>>();
        private readonly List<Action> undoLog = new List<Action>();
        private int openScopes;
        private int nextId = 1000;

        public Document()
        {
            Create = new Creation.Document(this);
            ProjectInformation = AddElement(new ProjectInfo { Name = "Project Information" });
            AddElement(new ViewFamilyType(ViewFamily.Section) { Name = "Building Section" });
            AddElement(new ViewFamilyType(ViewFamily.FloorPlan) { Name = "Floor Plan" });
            AddElement(new ViewFamilyType(ViewFamily.Drafting) { Name = "Drafting View" });
            AddElement(new FillPatternElement(true) { Name = "<Solid fill>" });
            AddElement(new DuctType(ConnectorProfileType.Round) { Name = "Round Duct" });
            AddElement(new DuctType(ConnectorProfileType.Rectangular) { Name = "Rectangular Duct" });
        }

        // The view a UIDocument made active.
        public View ActiveView { get; internal set; }

        public Creation.Document Create { get; }

        public ProjectInfo ProjectInformation { get; }

        internal IEnumerable<Element> Elements => elements.Values;

        internal Transaction OpenTransaction { get; set; }

        public Element GetElement(ElementId id) =>
            id != null && elements.TryGetValue(id.IntegerValue, out var element) ? element : null;

        public Element GetElement(Reference reference) => GetElement(reference?.ElementId);

        // Also deletes what depends on the element (a family's symbols, a symbol's instances, a
        // level's plan views) and returns all deleted ids.
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            var element = GetElement(elementId) ?? throw new ArgumentException("elementId is not an element of the document.");
            var deleted = new List<ElementId>();
            Remove(element, deleted);
            return deleted;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            if (elementIds.Any(id => GetElement(id) == null))
                throw new ArgumentException("An id is not an element of the document.");
            var deleted = new List<ElementId>();
            foreach (var element in elementIds.Select(GetElement).Where(e => e != null).ToList())
                Remove(element, deleted);
            return deleted;
        }

        // The model is always current.
        public void Regenerate()
        {
        }

        // A stand-in cannot read .rfa content: the family is named after the file, has one
        // symbol and declares no instance parameters. False when the file does not exist or a
        // family of that name is already loaded.
        public bool LoadFamily(string filename, out Family family)
        {
            family = null;
            if (!File.Exists(filename))
                return false;
            var name = Path.GetFileNameWithoutExtension(filename);
            if (Elements.OfType<Family>().Any(f => f.Name == name))
                return false;
            family = new Family(this, name, BuiltInCategory.OST_GenericModel);
            return true;
        }

        internal T AddElement<T>(T element) where T : Element
        {
            element.id = nextId++;
            element.UniqueId = Guid.NewGuid().ToString();
            element.Document = this;
            elements.Add(element.id, element);
            RecordUndo(() =>
            {
                elements.Remove(element.id);
                Detach(element);
            });
            return element;
        }

        private void Remove(Element element, List<ElementId> deleted)
        {
            if (!elements.Remove(element.id))
                return;
            deleted.Add(element.Id);
            var restore = Detach(element);
            RecordUndo(() =>
            {
                elements[element.id] = element;
                restore();
            });
            foreach (var dependent in Elements.Where(e => e.DependsOn(element)).ToList())
                Remove(dependent, deleted);
        }

        // Takes the element out of its relations and returns how to put it back.
        private Action Detach(Element element)
        {
            var restore = new List<Action>();
            foreach (var connector in element.OwnConnectors())
            {
                foreach (var other in connector.AllRefs.Cast<Connector>().ToList())
                {
                    connector.DisconnectFrom(other);
                    restore.Add(() => connector.ConnectTo(other));
                }
            }
            if (element is FilterElement)
            {
                foreach (var view in Elements.OfType<View>())
                {
                    var undo = view.DropFilter(element.Id);
                    if (undo != null)
                        restore.Add(undo);
                }
            }
            if (voidCuts.TryGetValue(element.id, out var cut))
            {
                voidCuts.Remove(element.id);
                restore.Add(() => voidCuts[element.id] = cut);
            }
            foreach (var list in voidCuts.Values.Where(l => l.Remove(element.id)))
                restore.Add(() => list.Add(element.id));
            return () => restore.ForEach(a => a());
        }

        internal void AddVoidCut(ElementId cutterId, ElementId cutId)
        {
            if (!voidCuts.TryGetValue(cutterId.IntegerValue, out var list))
                voidCuts[cutterId.IntegerValue] = list = new List<int>();
            if (list.Contains(cutId.IntegerValue))
                return;
            list.Add(cutId.IntegerValue);
            RecordUndo(() => list.Remove(cutId.IntegerValue));
        }

        internal ICollection<ElementId> GetCut(ElementId cutterId) =>
            voidCuts.TryGetValue(cutterId.IntegerValue, out var list)
                ? list.Select(i => new ElementId(i)).ToList()
                : new List<ElementId>();

        private void RecordUndo(Action undo)
        {
            if (openScopes > 0)
                undoLog.Add(undo);
        }

        // Transactions and groups: a scope starts at the current end of the undo log.
        internal int OpenScope()
        {
            openScopes++;
            return undoLog.Count;
        }

        internal void CloseScope(int mark, bool rollBack)
        {
            if (rollBack)
            {
                for (var i = undoLog.Count - 1; i >= mark; i--)
                    undoLog[i]();
                undoLog.RemoveRange(mark, undoLog.Count - mark);
            }
            openScopes--;
            if (openScopes == 0)
                undoLog.Clear();
        }
    }

    public abstract class ElementFilter
    {
        internal ElementFilter()
        {
        }

        public abstract bool PassesFilter(Element element);
    }

    // Passes elements whose bounding box meets the outline.
    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline outline;

        public BoundingBoxIntersectsFilter(Outline outline)
        {
            this.outline = outline;
        }

        public override bool PassesFilter(Element element)
        {
            var box = element.get_BoundingBox(null);
            return box != null && new Outline(box.Min, box.Max).Intersects(outline, 0);
        }
    }

    // Passes elements one of whose solids overlaps the solid.
    public class ElementIntersectsSolidFilter : ElementFilter
    {
        private readonly Solid solid;

        public ElementIntersectsSolidFilter(Solid solid)
        {
            this.solid = solid;
        }

        public override bool PassesFilter(Element element) => element.Solids().Any(s => s.Intersects(solid));
    }

    // Passes elements that are instances of one of the types (subclasses included).
    public class ElementMulticlassFilter : ElementFilter
    {
        private readonly List<Type> types;

        public ElementMulticlassFilter(IList<Type> typeList)
        {
            types = typeList.ToList();
        }

        public override bool PassesFilter(Element element) => types.Any(t => t.IsInstanceOfType(element));
    }

    // Each call narrows this collector and returns it. As in Revit, the collector must have a
    // filter before it is iterated, and an id list to start from must not be empty.
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document document;
        private readonly HashSet<ElementId> scope;
        private readonly List<Func<Element, bool>> filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            this.document = document;
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
            : this(document)
        {
            if (elementIds == null || elementIds.Count == 0)
                throw new ArgumentException("The input element id collection is empty.");
            scope = new HashSet<ElementId>(elementIds);
        }

        public FilteredElementCollector OfClass(Type type)
        {
            filters.Add(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            filters.Add(e => e.Category != null && e.Category.Id.IntegerValue == (int)category);
            return this;
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            filters.Add(filter.PassesFilter);
            return this;
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            filters.Add(e => !(e is ElementType));
            return this;
        }

        public IEnumerator<Element> GetEnumerator()
        {
            if (filters.Count == 0)
                throw new InvalidOperationException("The collector does not have a filter applied.");
            return document.Elements
                .Where(e => scope == null || scope.Contains(e.Id))
                .Where(e => filters.All(f => f(e)))
                .ToList()
                .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public enum TransactionStatus
    {
        Uninitialized,
        Started,
        RolledBack,
        Committed
    }

    // One started transaction per document at a time. Disposing a started one rolls it back.
    public class Transaction : IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int mark;

        public Transaction(Document document, string name)
        {
            this.document = document;
        }

        public TransactionStatus Start()
        {
            if (status == TransactionStatus.Started)
                throw new InvalidOperationException("The transaction has already been started.");
            if (document.OpenTransaction != null)
                throw new InvalidOperationException("Another transaction is already open in the document.");
            document.OpenTransaction = this;
            mark = document.OpenScope();
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Commit() => End(false);

        public TransactionStatus RollBack() => End(true);

        public TransactionStatus GetStatus() => status;

        public bool HasEnded() => status == TransactionStatus.Committed || status == TransactionStatus.RolledBack;

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
                RollBack();
        }

        private TransactionStatus End(bool rollBack)
        {
            if (status != TransactionStatus.Started)
                throw new InvalidOperationException("The transaction has not been started.");
            document.OpenTransaction = null;
            document.CloseScope(mark, rollBack);
            return status = rollBack ? TransactionStatus.RolledBack : TransactionStatus.Committed;
        }
    }

    // Groups transactions: Assimilate keeps what they did, RollBack (or Dispose while started)
    // undoes it.
    public class TransactionGroup : IDisposable
    {
        private readonly Document document;
        private TransactionStatus status = TransactionStatus.Uninitialized;
        private int mark;

        public TransactionGroup(Document document, string name)
        {
            this.document = document;
        }

        public TransactionStatus Start()
        {
            if (status == TransactionStatus.Started)
                throw new InvalidOperationException("The transaction group has already been started.");
            if (document.OpenTransaction != null)
                throw new InvalidOperationException("A transaction group cannot start while a transaction is open.");
            mark = document.OpenScope();
            return status = TransactionStatus.Started;
        }

        public TransactionStatus Assimilate() => End(false);

        public TransactionStatus RollBack() => End(true);

        public void Dispose()
        {
            if (status == TransactionStatus.Started)
                RollBack();
        }

        private TransactionStatus End(bool rollBack)
        {
            if (status != TransactionStatus.Started)
                throw new InvalidOperationException("The transaction group has not been started.");
            if (document.OpenTransaction != null)
                throw new InvalidOperationException("A transaction is still open in the group.");
            document.CloseScope(mark, rollBack);
            return status = rollBack ? TransactionStatus.RolledBack : TransactionStatus.Committed;
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Structure;

    public class Document
    {
        private readonly DB.Document document;

        internal Document(DB.Document document)
        {
            this.document = document;
        }

        // The instance takes the category of the symbol's family.
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType)
        {
            if (symbol.Document != document)
                throw new ArgumentException("The symbol is not in the document.");
            return document.AddElement(new FamilyInstance(symbol, location));
        }
    }
}
