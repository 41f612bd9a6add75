// Stand-in for Autodesk's Revit API (RevitAPI.dll, RevitAPIUI.dll) and AdWindows.dll: the
// application object, the command attributes, Revit's exception for a cancelled pick, and the
// main window handle.
// Stand-in-only members: none.
using System;
using System.Diagnostics;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        internal Application()
        {
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual
    }

    public enum RegenerationOption
    {
        Manual
    }

    public enum JournalingMode
    {
        NoCommandData
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
            Option = option;
        }

        public RegenerationOption Option { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode)
        {
            Mode = mode;
        }

        public JournalingMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    // Thrown by a pick that the user ends with Esc.
    public class OperationCanceledException : Exception
    {
        public OperationCanceledException(string message) : base(message)
        {
        }
    }
}

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        // The handle of this process's main window (zero when it has none).
        public static IntPtr ApplicationWindow => Process.GetCurrentProcess().MainWindowHandle;
    }
}
