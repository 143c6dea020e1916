/*
 * Starts the Xwt toolkit, shows the main window and runs the event loop, and builds a properties
 * dialog that edits four persisted user settings. Each control in the dialog takes its starting
 * value from Properties.Settings.Default and writes back to it from its change handler. Edits
 * therefore take effect in memory at once, but they reach storage only when the Close button calls
 * Save. Toggling low-memory mode also runs a callback supplied by whoever creates the dialog.
 */
namespace GalnoVio
{
    using System;

    using Xwt;

    using EvaluationMetrics;

    /// <summary>
    /// The default entry point for the application.
    /// </summary>
    public class Program
    {
        public static bool ShowMenuIcons = true;
        public static bool UseAsync = true;
        /// <summary>
        /// A value above zero makes the properties dialog give both its combo boxes a minimum
        /// height of 35; the initial -1 leaves their height to the toolkit.
        /// </summary>
        public static int HeightComboBox = -1;

        /// <summary>
        /// The main.
        /// </summary>
        /// <param name="type">
        /// The type.
        /// </param>
        public static void Main(ToolkitType type)
        {
            // The toolkit must be initialized with the chosen backend before any window or widget
            // is created.
            Application.Initialize(type);
            var mainWindow = new MainWindow();
            mainWindow.Show();
            // Run blocks until the application loop exits, so the window and toolkit are disposed
            // only after that.
            Application.Run();
            mainWindow.Dispose();
            Application.Dispose();
        }
    }

    /// <summary>
    /// The Properties Window.
    /// </summary>
    class PropertiesWindow : Window
    {
        /// <summary>
        /// ClearResults is invoked every time the low-memory check box is toggled.
        /// </summary>
        public PropertiesWindow(Action ClearResults)
        {
            this.Title = "Properties";
            this.Width = 450;
            // Closing the window from its frame only disposes it; unlike the Close button's
            // handler, this one does not call Save.
            this.Closed += (sender, e) =>
            {
                this.Dispose();
            };
            this.Icon = MainWindow.PropertiesIcon;
            var mainVBox = new VBox
            {
                ExpandVertical = true,
                ExpandHorizontal = true
            };
            this.Content = mainVBox;
            var overlappingThresholdHBox = new HBox
            {
                ExpandVertical = true,
                ExpandHorizontal = true,
                HorizontalPlacement = (WidgetPlacement)4,
                Margin = 10
            };
            var overlappingMethodHBox = new HBox
            {
                ExpandVertical = true,
                ExpandHorizontal = true,
                HorizontalPlacement = (WidgetPlacement)4,
                Margin = 10
            };
            var lowMemoryHBox = new HBox
            {
                ExpandVertical = true,
                ExpandHorizontal = true,
                HorizontalPlacement = (WidgetPlacement)4,
                Margin = 10
            };
            var copyClipboardHBox = new HBox
            {
                ExpandVertical = true,
                ExpandHorizontal = true,
                HorizontalPlacement = (WidgetPlacement)4,
                Margin = 10
            };

            overlappingThresholdHBox.PackStart(new Label("Overlapping Threshold:")
            {
                MinWidth = 150,
                ExpandHorizontal = false,
                HorizontalPlacement = WidgetPlacement.Start,
                TextAlignment = Alignment.End
            }, true);
            // The range is 0 to 1, shown with two decimals and stepped by 0.1; the stored setting,
            // 0.7 by default, supplies the starting value.
            var thrSpinButton = new SpinButton
            {
                MinimumValue = 0.0,
                MaximumValue = 1.0,
                Digits = 2,
                IncrementValue = 0.1,
                Value = Properties.Settings.Default.OverlappingThreshold,
                ExpandHorizontal = true,
                HorizontalPlacement = WidgetPlacement.Start,
                MinWidth = 200
            };
            thrSpinButton.ValueChanged += (sender, e) =>
            {
                // The spin button reports a double, which is narrowed to the float setting; the
                // change stays in memory until Save runs.
                Properties.Settings.Default.OverlappingThreshold = (float)thrSpinButton.Value;
            };
            overlappingThresholdHBox.PackStart(thrSpinButton, true);

            overlappingMethodHBox.PackStart(new Label("Overlapping Method:")
            {
                MinWidth = 150,
                ExpandHorizontal = true,
                HorizontalPlacement = WidgetPlacement.Start,
                TextAlignment = Alignment.End
            }, true);
            var overlappingMethodComboBox = new ComboBox
            {
                ExpandHorizontal = true,
                HorizontalPlacement = WidgetPlacement.Start,
                MinWidth = 200,
            };
            if (Program.HeightComboBox > 0)
                overlappingMethodComboBox.MinHeight = 35;
            // Item keys are the enum values cast to int, so the int stored in OverlappingMethod is
            // matched against these keys to pick the initial selection.
            overlappingMethodComboBox.Items.Add((int)EvalMetrics.OverlappingMethodType.IntersectionOverUnion, "Intersection Over Union");
            overlappingMethodComboBox.Items.Add((int)EvalMetrics.OverlappingMethodType.IntersectionOverArea, "Intersection Over Area");
            overlappingMethodComboBox.SelectedItem = Properties.Settings.Default.OverlappingMethod;
            overlappingMethodComboBox.SelectionChanged += (sender, e) =>
            {
                // Convert.ToInt32 turns the selected key back into the int setting; a null
                // selection converts to 0.
                Properties.Settings.Default.OverlappingMethod = Convert.ToInt32(overlappingMethodComboBox.SelectedItem);
            };
            overlappingMethodHBox.PackStart(overlappingMethodComboBox, true);

            lowMemoryHBox.PackStart(new Label("Low Memory Mode:")
            {
                MinWidth = 150,
                ExpandHorizontal = true,
                HorizontalPlacement = WidgetPlacement.Start,
                TextAlignment = Alignment.End,
                TooltipText = "Streaming the XML file instead of loading it to memory. Ideal for big XML files."
            }, true);
            var myLowMemoryCheckBox = new CheckBox("Enable")
            {
                HorizontalPlacement = WidgetPlacement.Start,
                ExpandHorizontal = true,
                MinWidth = 200,
                TooltipText = "Streaming the XML file instead of loading it to the memory. Ideal for big XML files."
            };
            myLowMemoryCheckBox.Active = Properties.Settings.Default.LowMemory;
            // The new mode is stored first and ClearResults runs afterwards, so anything the
            // callback does already sees the updated LowMemory value.
            myLowMemoryCheckBox.Toggled += (sender, e) =>
            {
                Properties.Settings.Default.LowMemory = myLowMemoryCheckBox.Active;
                ClearResults.Invoke();
            };
            lowMemoryHBox.PackStart(myLowMemoryCheckBox, true);

            copyClipboardHBox.PackStart(new Label("Copy to Clipboard Mode:")
            {
                MinWidth = 150,
                ExpandHorizontal = true,
                HorizontalPlacement = WidgetPlacement.Start,
                TextAlignment = Alignment.End
            }, true);
            var copyToClipboardComboBox = new ComboBox
            {
                ExpandHorizontal = true,
                HorizontalPlacement = WidgetPlacement.Start,
                MinWidth = 200,
            };
            if (Program.HeightComboBox > 0)
                copyToClipboardComboBox.MinHeight = 35;
            // Keys 0 and 1 are the values CopyClipboardMode stores; its default of 1 selects
            // "Average Values Only".
            copyToClipboardComboBox.Items.Add(0, "All Values");
            copyToClipboardComboBox.Items.Add(1, "Average Values Only");
            copyToClipboardComboBox.SelectedItem = Properties.Settings.Default.CopyClipboardMode;
            copyToClipboardComboBox.SelectionChanged += (sender, e) =>
                {
                    Properties.Settings.Default.CopyClipboardMode = Convert.ToInt32(copyToClipboardComboBox.SelectedItem);
                };
            copyClipboardHBox.PackStart(copyToClipboardComboBox, true);

            mainVBox.PackStart(overlappingThresholdHBox, true);
            mainVBox.PackStart(overlappingMethodHBox, true);
            mainVBox.PackStart(lowMemoryHBox, true);
            mainVBox.PackStart(copyClipboardHBox, true);

            var closeButton = new Button("Close")
            {
                ExpandHorizontal = true,
                HorizontalPlacement = WidgetPlacement.Center,
                Margin = 50,
                MinWidth = 100
            };
            // Save persists every value the handlers above have already written into
            // Settings.Default, including edits made before this click.
            closeButton.Clicked += (sender, e) =>
            {
                this.Dispose();
                Properties.Settings.Default.Save();
            };
            mainVBox.PackStart(closeButton, true);

        }
    }
}
