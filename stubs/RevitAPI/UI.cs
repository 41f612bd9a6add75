// Stand-in for Autodesk's Revit API (RevitAPIUI.dll): Autodesk.Revit.UI with .Events and
// .Selection. What Revit's user or Revit itself does is done by the host through plain members.
// Stand-in-only members:
//   new UIApplication(UIDocument activeUIDocument): the running application with that document.
//   new UIControlledApplication(UIApplication application): what OnStartup receives; its
//     ViewActivated forwards to that UIApplication.
//   new ExternalCommandData(UIApplication application): Application = application, View = the
//     active view of its active document when made.
//   ExternalEvent.RunQueued(UIApplication application): runs the handlers queued by Raise, in
//     order, clears the queue, returns how many ran (Revit does this when it is idle).
//   TaskDialog.Shown: the main instruction of every TaskDialog.Show, in order (Show also writes
//     "title: text" to the console); a test reads and clears it.
//   Selection.QueuePick(Reference reference): a user's click. PickObject takes the first queued
//     reference the pick accepts, dropping refused ones (a click on a refused element does
//     nothing); PickObjects takes all accepted ones. With none, both throw
//     Autodesk.Revit.Exceptions.OperationCanceledException, as Esc does. An ObjectType.Element
//     pick accepts plain references for which AllowElement is true; a LinkedElement pick accepts
//     link references for which AllowElement (given the RevitLinkInstance) and AllowReference
//     (given the reference and the point where it was picked) are true; Face, Edge and
//     PointOnElement picks ask both on plain references.
// UIDocument.GetOpenUIViews gives one UIView per view that has been made active; every view
// window has the rectangle (0, 0, 800, 600), as views maximised in one main window do.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);

        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
            View = application.ActiveUIDocument.ActiveView;
        }

        public UIApplication Application { get; }

        public View View { get; }
    }

    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument)
        {
            ActiveUIDocument = activeUIDocument;
            activeUIDocument.Application = this;
            Application = new ApplicationServices.Application();
        }

        public ApplicationServices.Application Application { get; }

        public UIDocument ActiveUIDocument { get; }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        internal void RaiseViewActivated() => ViewActivated?.Invoke(this, new ViewActivatedEventArgs());
    }

    public class UIControlledApplication
    {
        private readonly UIApplication application;

        public UIControlledApplication(UIApplication application)
        {
            this.application = application;
        }

        public event EventHandler<ViewActivatedEventArgs> ViewActivated
        {
            add => application.ViewActivated += value;
            remove => application.ViewActivated -= value;
        }
    }

    public class UIDocument
    {
        private readonly List<UIView> openViews = new List<UIView>();

        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection(document);
        }

        internal UIApplication Application { get; set; }

        public Document Document { get; }

        public Selection.Selection Selection { get; }

        // Setting it makes the view active in the document, opens a UIView for it and raises
        // ViewActivated. As in Revit, not while a transaction is open.
        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                if (Document.GetElement(value.Id) != value)
                    throw new ArgumentException("The view is not in this document.");
                if (Document.OpenTransaction != null)
                    throw new InvalidOperationException("The active view cannot be changed while a transaction is open.");
                if (Document.ActiveView == value)
                    return;
                Document.ActiveView = value;
                if (openViews.All(v => v.ViewId != value.Id))
                    openViews.Add(new UIView(value.Id));
                Application?.RaiseViewActivated();
            }
        }

        public View ActiveGraphicalView => Document.ActiveView;

        // Views deleted since are closed.
        public IList<UIView> GetOpenUIViews() => openViews.Where(v => Document.GetElement(v.ViewId) != null).ToList();
    }

    public class UIView
    {
        internal UIView(ElementId viewId)
        {
            ViewId = viewId;
        }

        public ElementId ViewId { get; }

        public Rectangle GetWindowRectangle() => new Rectangle(0, 0, 800, 600);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);

        string GetName();
    }

    public enum ExternalEventRequest
    {
        Accepted,
        Pending
    }

    public class ExternalEvent
    {
        private static readonly List<ExternalEvent> Queue = new List<ExternalEvent>();
        private readonly IExternalEventHandler handler;

        private ExternalEvent(IExternalEventHandler handler)
        {
            this.handler = handler;
        }

        public static ExternalEvent Create(IExternalEventHandler handler) =>
            new ExternalEvent(handler);

        // Queues the handler; Pending when it is already queued.
        public ExternalEventRequest Raise()
        {
            if (Queue.Contains(this))
                return ExternalEventRequest.Pending;
            Queue.Add(this);
            return ExternalEventRequest.Accepted;
        }

        // Events raised while these run wait for the next call.
        public static int RunQueued(UIApplication application)
        {
            var queued = Queue.ToList();
            Queue.Clear();
            foreach (var externalEvent in queued)
                externalEvent.handler.Execute(application);
            return queued.Count;
        }
    }

    public enum TaskDialogResult
    {
        Close = 8
    }

    public class TaskDialog
    {
        private TaskDialog()
        {
        }

        public static List<string> Shown { get; } = new List<string>();

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine(title + ": " + mainInstruction);
            Shown.Add(mainInstruction);
            return TaskDialogResult.Close;
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs()
        {
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    using Autodesk.Revit.Exceptions;

    public enum ObjectType
    {
        Nothing,
        Element,
        PointOnElement,
        Edge,
        Face,
        LinkedElement
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);

        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        private readonly Document document;
        private readonly List<Reference> queue = new List<Reference>();

        internal Selection(Document document)
        {
            this.document = document;
        }

        public void QueuePick(Reference reference) => queue.Add(reference);

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (queue.Count > 0)
            {
                var reference = queue[0];
                queue.RemoveAt(0);
                if (Accepts(reference, objectType, selectionFilter))
                    return reference;
            }
            throw new OperationCanceledException("The user aborted the pick operation.");
        }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var picked = queue.Where(r => Accepts(r, objectType, selectionFilter)).ToList();
            queue.Clear();
            if (picked.Count == 0)
                throw new OperationCanceledException("The user aborted the pick operation.");
            return picked;
        }

        private bool Accepts(Reference reference, ObjectType objectType, ISelectionFilter filter)
        {
            var linked = reference.LinkedElementId != ElementId.InvalidElementId;
            if (objectType == ObjectType.Nothing || linked != (objectType == ObjectType.LinkedElement))
                return false;
            var element = document.GetElement(reference.ElementId);
            if (element == null)
                return false;
            if (linked && (!(element is RevitLinkInstance link) || link.GetLinkDocument().GetElement(reference.LinkedElementId) == null))
                return false;
            if (filter == null)
                return true;
            if (!filter.AllowElement(element))
                return false;
            return objectType == ObjectType.Element || filter.AllowReference(reference, reference.Point);
        }
    }
}
