// Stand-in for the Xwt UI toolkit, written from this project's calls: each widget wraps a GTK 3 (Gtk#) widget.
using System;
using System.Collections.Generic;
using Xwt.Drawing;

namespace Xwt
{
    public enum WidgetPlacement
    {
        Fill,
        Start,
        Center,
        End
    }

    public enum Alignment
    {
        Start,
        Center,
        End
    }

    public abstract class Widget
    {
        internal readonly Gtk.Widget Backend;

        private WidgetPlacement horizontalPlacement;

        private WidgetPlacement verticalPlacement;

        protected Widget(Gtk.Widget backend)
        {
            Backend = backend;
        }

        public bool ExpandHorizontal { get { return Backend.Hexpand; } set { Backend.Hexpand = value; } }

        public bool ExpandVertical { get { return Backend.Vexpand; } set { Backend.Vexpand = value; } }

        public WidgetPlacement HorizontalPlacement
        {
            get { return horizontalPlacement; }
            set { horizontalPlacement = value; Backend.Halign = ToAlign(value); }
        }

        public WidgetPlacement VerticalPlacement
        {
            get { return verticalPlacement; }
            set { verticalPlacement = value; Backend.Valign = ToAlign(value); }
        }

        public double Margin
        {
            get { return MarginTop; }
            set { MarginLeft = MarginRight = MarginTop = MarginBottom = value; }
        }

        public double MarginLeft { get { return Backend.MarginLeft; } set { Backend.MarginLeft = (int)value; } }

        public double MarginRight { get { return Backend.MarginRight; } set { Backend.MarginRight = (int)value; } }

        public double MarginTop { get { return Backend.MarginTop; } set { Backend.MarginTop = (int)value; } }

        public double MarginBottom { get { return Backend.MarginBottom; } set { Backend.MarginBottom = (int)value; } }

        public double MinWidth { get { return Backend.WidthRequest; } set { Backend.WidthRequest = (int)value; } }

        public double MinHeight { get { return Backend.HeightRequest; } set { Backend.HeightRequest = (int)value; } }

        public string TooltipText { get { return Backend.TooltipText; } set { Backend.TooltipText = value; } }

        /// <summary>
        /// In this stub a widget set to false before its window's Show does not stay hidden,
        /// because Show calls GTK's ShowAll, which shows every child; before Show the getter also
        /// gives false. In Xwt a widget starts visible and one set to false stays hidden.
        /// </summary>
        public bool Visible { get { return Backend.Visible; } set { Backend.Visible = value; } }

        public bool Sensitive { get { return Backend.Sensitive; } set { Backend.Sensitive = value; } }

        /// <summary>
        /// A value outside the enumeration fills, like the default.
        /// </summary>
        private static Gtk.Align ToAlign(WidgetPlacement placement)
        {
            switch (placement)
            {
                case WidgetPlacement.Start:
                    return Gtk.Align.Start;
                case WidgetPlacement.Center:
                    return Gtk.Align.Center;
                case WidgetPlacement.End:
                    return Gtk.Align.End;
                default:
                    return Gtk.Align.Fill;
            }
        }
    }

    public abstract class Box : Widget
    {
        protected Box(Gtk.Orientation orientation) : base(new Gtk.Box(orientation, 6))
        {
        }

        public void PackStart(Widget widget, bool expand = false, bool fill = true)
        {
            ((Gtk.Box)Backend).PackStart(widget.Backend, expand, fill, 0);
        }

        public void PackStart(Widget widget, bool expand, WidgetPlacement vpos, WidgetPlacement hpos)
        {
            widget.VerticalPlacement = vpos;
            widget.HorizontalPlacement = hpos;
            PackStart(widget, expand);
        }
    }

    public class VBox : Box
    {
        public VBox() : base(Gtk.Orientation.Vertical)
        {
        }
    }

    public class HBox : Box
    {
        public HBox() : base(Gtk.Orientation.Horizontal)
        {
        }
    }

    public class Label : Widget
    {
        /// <summary>
        /// The field starts at Start while the GTK label's own alignment starts centred, so until
        /// TextAlignment is set the text sits in the middle in this stub, unlike Xwt, where a new
        /// label is aligned to the start.
        /// </summary>
        private Alignment textAlignment;

        public Label() : this(string.Empty)
        {
        }

        public Label(string text) : base(new Gtk.Label(text))
        {
        }

        public string Text { get { return ((Gtk.Label)Backend).Text; } set { ((Gtk.Label)Backend).Text = value; } }

        public Alignment TextAlignment
        {
            get { return textAlignment; }
            // Start, Center and End sit at 0, 0.5 and 1 of the label's width.
            set { textAlignment = value; ((Gtk.Label)Backend).Xalign = (int)value / 2f; }
        }
    }

    public class Button : Widget
    {
        public Button(string label) : base(new Gtk.Button(label))
        {
            ((Gtk.Button)Backend).Clicked += (sender, e) => Clicked?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Clicked;
    }

    public class TextEntry : Widget
    {
        private Color backgroundColor;

        public TextEntry() : base(new Gtk.Entry())
        {
            backgroundColor = new Color(Backend.StyleContext.GetBackgroundColor(Gtk.StateFlags.Normal));
        }

        public string Text { get { return ((Gtk.Entry)Backend).Text; } set { ((Gtk.Entry)Backend).Text = value; } }

        public bool ReadOnly { get { return !((Gtk.Entry)Backend).IsEditable; } set { ((Gtk.Entry)Backend).IsEditable = !value; } }

        public object Tag { get; set; }

        /// <summary>
        /// Starts as the theme's colour, so setting it back restores the normal look.
        /// </summary>
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; Backend.OverrideBackgroundColor(Gtk.StateFlags.Normal, value.Rgba); }
        }
    }

    public class ComboBox : Widget
    {
        public ComboBox() : base(new Gtk.ComboBoxText())
        {
            Items = new ItemCollection((Gtk.ComboBoxText)Backend);
            ((Gtk.ComboBoxText)Backend).Changed += (sender, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public ItemCollection Items { get; private set; }

        /// <summary>
        /// The value given to Items.Add for the selected item; setting one that is not there
        /// selects nothing.
        /// </summary>
        public object SelectedItem
        {
            get { return SelectedIndex < 0 ? null : Items.Values[SelectedIndex]; }
            set { SelectedIndex = Items.Values.IndexOf(value); }
        }

        public int SelectedIndex { get { return ((Gtk.ComboBoxText)Backend).Active; } set { ((Gtk.ComboBoxText)Backend).Active = value; } }

        public string SelectedText { get { return ((Gtk.ComboBoxText)Backend).ActiveText; } }

        public event EventHandler SelectionChanged;
    }

    public class ItemCollection
    {
        internal readonly List<object> Values = new List<object>();

        private readonly Gtk.ComboBoxText combo;

        internal ItemCollection(Gtk.ComboBoxText combo)
        {
            this.combo = combo;
        }

        public void Add(object value)
        {
            Add(value, Convert.ToString(value));
        }

        public void Add(object value, string text)
        {
            Values.Add(value);
            combo.AppendText(text);
        }

        public void Clear()
        {
            Values.Clear();
            combo.RemoveAll();
        }
    }

    public class SpinButton : Widget
    {
        public SpinButton() : base(new Gtk.SpinButton(0, 100, 1))
        {
            ((Gtk.SpinButton)Backend).ValueChanged += (sender, e) => ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public double MinimumValue { get { return Adjustment.Lower; } set { Adjustment.Lower = value; } }

        public double MaximumValue { get { return Adjustment.Upper; } set { Adjustment.Upper = value; } }

        public double IncrementValue { get { return Adjustment.StepIncrement; } set { Adjustment.StepIncrement = value; } }

        public int Digits { get { return (int)((Gtk.SpinButton)Backend).Digits; } set { ((Gtk.SpinButton)Backend).Digits = (uint)value; } }

        public double Value { get { return ((Gtk.SpinButton)Backend).Value; } set { ((Gtk.SpinButton)Backend).Value = value; } }

        public event EventHandler ValueChanged;

        private Gtk.Adjustment Adjustment
        {
            get { return ((Gtk.SpinButton)Backend).Adjustment; }
        }
    }

    public class CheckBox : Widget
    {
        public CheckBox(string label) : base(new Gtk.CheckButton(label))
        {
            ((Gtk.CheckButton)Backend).Toggled += (sender, e) => Toggled?.Invoke(this, EventArgs.Empty);
        }

        public bool Active { get { return ((Gtk.CheckButton)Backend).Active; } set { ((Gtk.CheckButton)Backend).Active = value; } }

        public event EventHandler Toggled;
    }

    public class Frame : Widget
    {
        // Holds the content inside the frame, so that Padding spaces it from the frame's border.
        private readonly Gtk.Box inner = new Gtk.Box(Gtk.Orientation.Vertical, 0);

        private Widget content;

        public Frame() : base(new Gtk.Frame())
        {
            ((Gtk.Frame)Backend).Add(inner);
        }

        public string Label { get { return ((Gtk.Frame)Backend).Label; } set { ((Gtk.Frame)Backend).Label = value; } }

        public double Padding { get { return inner.BorderWidth; } set { inner.BorderWidth = (uint)value; } }

        public Widget Content
        {
            get { return content; }
            // In this stub each set packs the new widget beside any earlier content, and the
            // getter returns only the last one; in Xwt, setting Content replaces the old content.
            set { content = value; inner.PackStart(value.Backend, true, true, 0); }
        }
    }

    public class ImageView : Widget
    {
        private Image image;

        public ImageView() : base(new Gtk.Image())
        {
        }

        public Image Image
        {
            get { return image; }
            set { image = value; ((Gtk.Image)Backend).Pixbuf = value.Pixbuf; }
        }
    }
}
