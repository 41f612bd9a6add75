// Replacement for the MouseKeyHook package (Gma.System.MouseKeyHook), which the package registry
// does not serve. A global keyboard and mouse hook is a device of the desktop session: this
// stand-in gives the members EllaNia calls and raises no events.
using System;
using System.Windows.Forms;

namespace Gma.System.MouseKeyHook
{
    public static class Hook
    {
        public static IKeyboardMouseEvents AppEvents() => new AppEventFacade();
    }

    public interface IKeyboardMouseEvents : IDisposable
    {
        event KeyEventHandler KeyUp;
        event EventHandler<MouseEventExtArgs> MouseUpExt;
    }

    public class MouseEventExtArgs : MouseEventArgs
    {
        public MouseEventExtArgs(MouseButtons buttons, int clicks, int x, int y, int delta)
            : base(buttons, clicks, x, y, delta)
        {
        }

        public bool Handled { get; set; }
    }

    internal class AppEventFacade : IKeyboardMouseEvents
    {
        public event KeyEventHandler KeyUp { add { } remove { } }
        public event EventHandler<MouseEventExtArgs> MouseUpExt { add { } remove { } }

        public void Dispose()
        {
        }
    }
}
