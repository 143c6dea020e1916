// Stand-in for the Xwt UI toolkit, written from this project's calls: windows, menus and dialogs of GTK 3 (Gtk#).
using System;
using System.Collections.Generic;
using Xwt.Drawing;

namespace Xwt
{
    public enum WindowLocation
    {
        CenterScreen
    }

    public class Window : IDisposable
    {
        internal readonly Gtk.Window Backend = new Gtk.Window(Gtk.WindowType.Toplevel);

        // The menu bar above the content.
        private readonly Gtk.Box root = new Gtk.Box(Gtk.Orientation.Vertical, 0);

        private int width = -1;

        private int height = -1;

        private WindowLocation initialLocation;

        private Image icon;

        private Menu mainMenu;

        private Widget content;

        public Window()
        {
            Backend.Add(root);
            // Closing from the frame hides the window and raises Closed; the handlers decide
            // whether to dispose it or to quit.
            Backend.DeleteEvent += (sender, e) =>
            {
                e.RetVal = true;
                Backend.Hide();
                Closed?.Invoke(this, EventArgs.Empty);
            };
        }

        public event EventHandler Closed;

        public string Title { get { return Backend.Title; } set { Backend.Title = value; } }

        /// <summary>
        /// The getter gives the last value set, or -1 before any, and does not follow the window's
        /// actual size, unlike Xwt, whose Width and Height report the window's current bounds.
        /// </summary>
        public double Width { get { return width; } set { width = (int)value; Resize(); } }

        public double Height { get { return height; } set { height = (int)value; Resize(); } }

        public bool ShowInTaskbar { get { return !Backend.SkipTaskbarHint; } set { Backend.SkipTaskbarHint = !value; } }

        public WindowLocation InitialLocation
        {
            get { return initialLocation; }
            set { initialLocation = value; Backend.WindowPosition = Gtk.WindowPosition.Center; }
        }

        public Image Icon
        {
            get { return icon; }
            set { icon = value; Backend.Icon = value.Pixbuf; }
        }

        public Menu MainMenu
        {
            get { return mainMenu; }
            set
            {
                mainMenu = value;
                var bar = new Gtk.MenuBar();
                foreach (var item in value.Backend.Children)
                {
                    value.Backend.Remove(item);
                    bar.Append(item);
                }
                root.PackStart(bar, false, false, 0);
                root.ReorderChild(bar, 0);
            }
        }

        public Widget Content
        {
            get { return content; }
            // In this stub each set packs one more widget below the menu bar rather than replacing
            // the earlier content, as Xwt does.
            set { content = value; root.PackEnd(value.Backend, true, true, 0); }
        }

        public void Show()
        {
            // ShowAll also shows any child whose Visible was set to false, which Xwt would leave
            // hidden.
            Backend.ShowAll();
        }

        public void Dispose()
        {
            Backend.Destroy();
        }

        /// <summary>
        /// A side not set yet takes the content's minimum.
        /// </summary>
        private void Resize()
        {
            Backend.Resize(Math.Max(width, 1), Math.Max(height, 1));
        }
    }

    public class Menu
    {
        internal readonly Gtk.Menu Backend = new Gtk.Menu();

        public Menu()
        {
            Items = new MenuItemCollection(Backend);
        }

        public MenuItemCollection Items { get; private set; }
    }

    public class MenuItemCollection
    {
        private readonly Gtk.Menu menu;

        internal MenuItemCollection(Gtk.Menu menu)
        {
            this.menu = menu;
        }

        public void Add(MenuItem item)
        {
            menu.Append(item.Backend);
        }
    }

    public class MenuItem
    {
        internal readonly Gtk.ImageMenuItem Backend;

        private Image image;

        private Menu subMenu;

        public MenuItem(string label)
        {
            Backend = new Gtk.ImageMenuItem(label);
            Backend.Activated += (sender, e) => Clicked?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Clicked;

        public Image Image
        {
            get { return image; }
            set
            {
                image = value;
                Backend.Image = new Gtk.Image(value.Pixbuf);
                Backend.AlwaysShowImage = true;
            }
        }

        public Menu SubMenu
        {
            get { return subMenu; }
            set { subMenu = value; Backend.Submenu = value.Backend; }
        }
    }

    public static class MessageDialog
    {
        public static void ShowError(Window parent, string text)
        {
            var dialog = new Gtk.MessageDialog(parent.Backend, Gtk.DialogFlags.Modal, Gtk.MessageType.Error, Gtk.ButtonsType.Ok, false, "{0}", text);
            dialog.Run();
            dialog.Destroy();
        }
    }

    public class FileDialogFilter
    {
        public FileDialogFilter(string name, string pattern)
        {
            Name = name;
            Pattern = pattern;
        }

        public string Name { get; private set; }

        public string Pattern { get; private set; }
    }

    public class OpenFileDialog
    {
        private readonly string title;

        public OpenFileDialog(string title)
        {
            this.title = title;
            Filters = new List<FileDialogFilter>();
        }

        public List<FileDialogFilter> Filters { get; private set; }

        public string FileName { get; private set; }

        /// <summary>
        /// Shows the modal chooser; true when a file was chosen.
        /// </summary>
        public bool Run()
        {
            var dialog = new Gtk.FileChooserDialog(title, null, Gtk.FileChooserAction.Open, "Cancel", Gtk.ResponseType.Cancel, "Open", Gtk.ResponseType.Accept);
            foreach (var filter in Filters)
            {
                var gtkFilter = new Gtk.FileFilter { Name = filter.Name };
                gtkFilter.AddPattern(filter.Pattern);
                dialog.AddFilter(gtkFilter);
            }

            bool chosen = dialog.Run() == (int)Gtk.ResponseType.Accept;
            FileName = dialog.Filename;
            dialog.Destroy();
            return chosen;
        }
    }
}
