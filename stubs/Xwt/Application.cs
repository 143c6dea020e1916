// Stand-in for the Xwt UI toolkit, written from this project's calls: GTK 3 (Gtk#) does the work.
using System.Threading;

namespace Xwt
{
    public enum ToolkitType
    {
        Gtk3,
        Wpf
    }

    public static class Application
    {
        /// <summary>
        /// Starts GTK; every toolkit type is drawn with GTK 3 here. Code after an await in a UI
        /// handler resumes on the GTK main loop through the synchronization context.
        /// </summary>
        public static void Initialize(ToolkitType type)
        {
            Gtk.Application.Init();
            SynchronizationContext.SetSynchronizationContext(new GLib.GLibSynchronizationContext());
        }

        public static void Run()
        {
            Gtk.Application.Run();
        }

        public static void Exit()
        {
            Gtk.Application.Quit();
        }

        /// <summary>
        /// GTK holds nothing more to release once its main loop has ended.
        /// </summary>
        public static void Dispose()
        {
        }
    }

    public static class Clipboard
    {
        public static void SetText(string text)
        {
            Gtk.Clipboard.Get(Gdk.Selection.Clipboard).Text = text;
        }
    }
}
