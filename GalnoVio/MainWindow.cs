/*
 * Builds an evaluation window that loads a ranked word-spotting results XML file and a query
 * relevance judgements XML file, scores one against the other and shows the metrics. Loading
 * stores either a deserialized results object or, in low-memory mode, just the results path; the
 * judgements are always deserialized. The calculate button fills evaluationResults with one metric
 * set per query key and meanEvaluationResults with their mean, then fills the query combo box.
 * Selecting a combo entry writes that set's numbers into the text boxes and redraws the
 * precision-recall plot. Loading a file, clearing or changing properties empties the displayed
 * numbers.
 */
namespace GalnoVio
{
    using System;
    using System.Threading.Tasks;
    using System.Text;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Collections.Concurrent;
    using Xwt;
    using Xwt.Drawing;
    using OxyPlot;
    using OxyPlot.Axes;
    using OxyPlot.Series;
    using OxyPlot.Xwt;
    using EvaluationMetrics;

    /// <summary>
    /// Evaluation Tool's main window
    /// </summary>
    class MainWindow : Window
    {
        /// <summary>
        /// Deserialized results, used only when the LowMemory setting is off; null until a load
        /// succeeds or after a clear.
        /// </summary>
        public VCGXMLFormats.RelevanceListings wsResults;

        /// <summary>
        /// Deserialized judgements; both calculate paths require it to be non-null.
        /// </summary>
        public VCGXMLFormats.QueryRelevanceJudgements qRelJ;

        /// <summary>
        /// Per-query metric sets keyed by query id, replaced on each calculation; its keys feed the
        /// combo box and the clipboard rows.
        /// </summary>
        public ConcurrentDictionary<string, MultipleQueriesEval.EvalMetricSet> evaluationResults;

        /// <summary>
        /// Mean over all queries, set after evaluationResults; while it is null the clipboard
        /// button does nothing.
        /// </summary>
        public MultipleQueriesEval.EvalMetricSet meanEvaluationResults;

        private VBox mainVBox;

        private VBox BoxEvalMetrics;

        private HBox boxResults;

        private HBox boxGT;

        private HBox boxButtons;

        private TextEntry TextEntryResultsLocation;

        private TextEntry TextEntryGTLocation;

        private Button buttonLoadResults;

        private Button buttonLoadGT;

        private Button buttonCalcEvalMetrics;

        private Button buttonCopyClip;

        private Button buttonClearResults;

        private ComboBox comboQuery;

        private TextEntry TextEntryP5;

        private TextEntry TextEntryP10;

        private TextEntry TextEntryRP;

        private TextEntry TextEntryMAP;

        private TextEntry TextEntryNDCG;

        private TextEntry TextEntryNDCGBinary;

        private FileDialogFilter XMLFilter;

        private FileDialogFilter AllFilter;

        private Label labelMAP;

        private PlotView myPlot;

        private Frame frameResults;

        /// <summary>
        /// Background of an untouched text entry, used to undo the green and red load-status
        /// colours.
        /// </summary>
        private Color normalStateColor;

        public static Xwt.Drawing.Image PropertiesIcon = Xwt.Drawing.Image.FromResource("GalnoVio.properties_icon.png");

        public static Xwt.Drawing.Image AboutIcon = Xwt.Drawing.Image.FromResource("GalnoVio.help_icon.png");

        /// <summary>
        /// Results path kept for the low-memory path, which reopens the file at calculate time
        /// instead of holding it in memory; empty means nothing loaded.
        /// </summary>
        public string FilenameResults = string.Empty;

        /// <summary>
        /// Creates a window containing a file:
        /// <para>- Load button to execute load events</para>
        /// <para>- Textbox with the file's location</para>
        /// <para>- If the file was already correctly loaded, with the right XML format, the Textbox is coloured green. When not, it is set red</para>
        /// <para>Only after the two files are loaded into memory, the user can press the button calculate to evaluate the XML Ranked list with the Ground truth, showing the results in the main window.</para>
        /// <para>There is a 'copy to clipboard' button that formats the result to a text in tab format, to past into Excel</para>
        /// <para>Moreover, there's a menu with options: 1 --&gt; menu properties, 2 --&gt; menu about, 3 --&gt; menu quit</para>
        /// </summary>
        public MainWindow()
        {
            // Configure main window
            // Create box to contain everything!

            XMLFilter = new FileDialogFilter("XML Files", "*.xml");
            AllFilter = new FileDialogFilter("All Files", "*.*");
            Title = "Orchard Lab Evaluation Tool";
            Width = 640;
            Height = 200;
            ShowInTaskbar = true;
            InitialLocation = WindowLocation.CenterScreen;
            // Closing the window saves the user settings before exiting, the same steps as the
            // Quit menu item.
            Closed += delegate(object sender, EventArgs ev)
            {
                GalnoVio.Properties.Settings.Default.Save();
                Xwt.Application.Exit();
            };

            // The window's icon
            Icon = Image.FromResource("GalnoVio.logo_small.ico");
            mainVBox = new VBox { ExpandHorizontal = true, ExpandVertical = true, HorizontalPlacement = WidgetPlacement.Fill, VerticalPlacement = WidgetPlacement.Fill, MarginRight = 10 };

            // Menu
            Menu mainMenu = new Menu();
            MenuItem itemOptions;

            MenuItem propertiesItem = new MenuItem("Properties");
            if (Program.ShowMenuIcons)
            {
                propertiesItem.Image = PropertiesIcon;
            }

            propertiesItem.Clicked += delegate (object sender, EventArgs e)
            {
                // The properties window is handed the clear routine as a callback, so it can reset
                // loaded state from there.
                new PropertiesWindow(onButtonClearResultsClicked).Show();
            };

            MenuItem aboutItem = new MenuItem("About");
            if (Program.ShowMenuIcons)
            {
                aboutItem.Image = AboutIcon;
            }

            aboutItem.Clicked += delegate (object sender, EventArgs e)
            {
                new AboutWindow().Show();
            };

            MenuItem quitItem = new MenuItem("Quit");
            if (Program.ShowMenuIcons)
            {
                quitItem.Image = Xwt.Drawing.Image.FromResource("GalnoVio.quit_icon.png");
            }

            quitItem.Clicked += delegate(object sender, EventArgs args)
            {
                GalnoVio.Properties.Settings.Default.Save();
                Xwt.Application.Exit();
            };

            itemOptions = new MenuItem("Options");
            itemOptions.SubMenu = new Menu();
            itemOptions.SubMenu.Items.Add(propertiesItem);
            itemOptions.SubMenu.Items.Add(aboutItem);
            itemOptions.SubMenu.Items.Add(quitItem);

            mainMenu.Items.Add(itemOptions);
            MainMenu = mainMenu;

            //Box to load results XML Wordspotting file
            boxResults = new HBox { ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Fill, VerticalPlacement = WidgetPlacement.Start };

            this.boxResults.PackStart(new Label { Text = "Word Spotting Results:", MinWidth = 205, TextAlignment = Alignment.End });

            //Text entry that holds the results' location
            TextEntryResultsLocation = new TextEntry { ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Fill, MinWidth = 200, Tag = false, ReadOnly = true, Text = string.Empty, ExpandVertical = false, VerticalPlacement = WidgetPlacement.Center };

            // Captured right after construction, before any load has coloured the entry, so it
            // holds the default background.
            this.normalStateColor = this.TextEntryResultsLocation.BackgroundColor;

            this.boxResults.PackStart(this.TextEntryResultsLocation, true);

            buttonLoadResults = new Button("Select") { ExpandHorizontal = false, MinWidth = 150, ExpandVertical = false };

            // With UseAsync the results file is read off the UI thread and the buttons are
            // disabled meanwhile; otherwise the read blocks the UI.
            if (Program.UseAsync)
            {
                buttonLoadResults.Clicked += this.OnButtonLoadResultsClickedAsync;
            }
            else
            {
                buttonLoadResults.Clicked += this.OnButtonLoadResultsClicked;
            }

            boxResults.PackStart(buttonLoadResults, false);

            mainVBox.PackStart(boxResults);

            // Box load  Ground truth XML file
            boxGT = new HBox { ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Fill, VerticalPlacement = WidgetPlacement.Start };

            this.boxGT.PackStart(new Label { Text = "Query Relenvace Judgements:", MinWidth = 205, TextAlignment = Alignment.End });

            TextEntryGTLocation = new TextEntry { ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Fill, MinWidth = 200, Tag = false, ReadOnly = true, Text = string.Empty, ExpandVertical = false, VerticalPlacement = WidgetPlacement.Center };
            
            this.boxGT.PackStart(TextEntryGTLocation, true);

            buttonLoadGT = new Button("Select") { ExpandHorizontal = false, MinWidth = 150, ExpandVertical = false };
            
            // Judgements are always loaded synchronously, whatever UseAsync is.
            buttonLoadGT.Clicked += OnButtonLoadJudgementsClicked;
            
            boxGT.PackStart(buttonLoadGT, false);
            
            mainVBox.PackStart(boxGT);

            //Creates a box to hold the calc and clipboard buttons
            boxButtons = new HBox { ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Fill, VerticalPlacement = WidgetPlacement.Center, MinHeight = 100, ExpandVertical = false };

            //The calculate button
            buttonCalcEvalMetrics = new Button("Calculate Evaluation Metrics") { ExpandHorizontal = true, MinWidth = 280, ExpandVertical = false, VerticalPlacement = WidgetPlacement.Center };

            buttonCalcEvalMetrics.Clicked += delegate(object sender, EventArgs e)
            {
                // The LowMemory setting picks the path, so it must match the setting in force when
                // the results file was loaded: that load filled either FilenameResults or
                // wsResults, not both.
                if (GalnoVio.Properties.Settings.Default.LowMemory)
                {
                    if (FilenameResults == string.Empty || qRelJ == null)
                    {
                        MessageDialog.ShowError(this, "You must load the Results and the Query Relevance Judgments XML files");
                        return;
                    }

                    try
                    {
                        // The reader is disposed as soon as the streaming evaluation returns;
                        // format errors in the results file only surface here, not at load time.
                        using (XmlReader testReader = XmlReader.Create(FilenameResults))
                        {
                            // The stored setting is cast to the overlapping-method enum, so its
                            // integer must match one of that enum's values.
                            this.evaluationResults = MultipleQueriesEval.calcMultiEvalsStream(testReader, qRelJ, GalnoVio.Properties.Settings.Default.OverlappingThreshold, (EvalMetrics.OverlappingMethodType)GalnoVio.Properties.Settings.Default.OverlappingMethod);
                        }

                        if (this.evaluationResults.Count() == 0)
                        {
                            MessageDialog.ShowError(this, "There is not any meaningful info in the WordSpotting Results XML file. ");
                        }
                    }
                    catch (Exception e2)
                    {
                        MessageDialog.ShowError(this, e2.Message);
                        return;
                    }
                }
                else
                {
                    if (wsResults == null || qRelJ == null)
                    {
                        MessageDialog.ShowError(this, "You must load the Results and the Query Relevance Judgments XML files");
                        return;
                    }

                    try
                    {
                        // Judged against already deserialized results, with the same threshold and
                        // overlapping method as the streaming path.
                        this.evaluationResults = MultipleQueriesEval.calcMultiEvals(this.wsResults, this.qRelJ, GalnoVio.Properties.Settings.Default.OverlappingThreshold, (EvalMetrics.OverlappingMethodType)GalnoVio.Properties.Settings.Default.OverlappingMethod);
                    }
                    catch (Exception e2)
                    {
                        MessageDialog.ShowError(this, e2.InnerException.Message);
                        return;
                    }
                }

                // Reached only when the calculation did not throw; the mean must be set before
                // showResults, because selecting ALL in the combo reads it.
                this.meanEvaluationResults = MultipleQueriesEval.meanMultiEvals(this.evaluationResults);
                this.showResults();
            };

            // Add Results Buttons
            buttonClearResults = new Button("Clear Results") { ExpandHorizontal = false, MinWidth = 190, ExpandVertical = false, VerticalPlacement = WidgetPlacement.Center };

            // Same routine the properties window receives as its callback.
            buttonClearResults.Clicked += delegate(object sender, EventArgs args)
            {
                this.onButtonClearResultsClicked();
            };

            buttonCopyClip = new Button("Copy to Clipboard") { ExpandHorizontal = false, MinWidth = 190, ExpandVertical = false, VerticalPlacement = WidgetPlacement.Center };

            buttonCopyClip.Clicked += OnButtonCopyToClipboardClicked;

            boxButtons.PackStart(buttonCalcEvalMetrics, true, false);
            boxButtons.PackStart(buttonCopyClip, true, false);
            boxButtons.PackStart(buttonClearResults, true, false);

            mainVBox.PackStart(boxButtons);

            // The window's boxes
            frameResults = new Frame { Label = "Evaluation Metrics", MarginTop = 20, Visible = true, Padding = 15, ExpandVertical = true };

            mainVBox.PackStart(frameResults, true, true);           

            //Evaluation metrics layout
            BoxEvalMetrics = new VBox();
            frameResults.Content = BoxEvalMetrics;
            HBox firstPanel = new HBox { ExpandHorizontal = true, MarginTop = 5, MarginBottom = 20, HorizontalPlacement = WidgetPlacement.Fill };
            firstPanel.PackStart(new Label("Query:"), true, false);
            this.comboQuery = new ComboBox() { MinWidth = 150, ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Fill };

            if (Program.HeightComboBox > 0)
            {
                comboQuery.MinHeight = 30;
            }

            // Index 0 is the ALL entry showing the mean; higher indexes show the query whose id is
            // the selected text; a negative index (nothing selected) changes nothing.
            comboQuery.SelectionChanged += delegate(object sender, EventArgs e)
            {
                if (comboQuery.SelectedIndex == 0)
                {
                    this.showResultbyQuery();
                }
                else if (comboQuery.SelectedIndex > 0)
                {
                    this.showResultbyQuery(comboQuery.SelectedText);
                }
            };

            firstPanel.PackStart(comboQuery, true, false);
            BoxEvalMetrics.PackStart(firstPanel, false, WidgetPlacement.Center, WidgetPlacement.Center);

            HBox row1 = new HBox { ExpandHorizontal = true };

            this.TextEntryP5 = new TextEntry { ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Fill, Text = string.Empty };
            this.TextEntryP10 = new TextEntry { ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Fill, Text = string.Empty };
            this.TextEntryRP = new TextEntry { ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Fill, Text = string.Empty };
            this.TextEntryMAP = new TextEntry { ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Fill, Text = string.Empty };
            this.TextEntryNDCG = new TextEntry { ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Fill, Text = string.Empty };
            this.TextEntryNDCGBinary = new TextEntry { ExpandHorizontal = true, HorizontalPlacement = WidgetPlacement.Fill, Text = string.Empty };
            labelMAP = new Label() { Text = "AP:", MarginLeft = 35, MinWidth = 90, HorizontalPlacement = WidgetPlacement.Start };

            row1.PackStart(new Label { Text = "P5:", MinWidth = 30 }, false, false);
            row1.PackStart(TextEntryP5, true, true);
            row1.PackStart(this.labelMAP, false, false);
            row1.PackStart(TextEntryMAP, true, true);
            row1.PackStart(new Label { Text = "NDCG:", MarginLeft = 35, MinWidth = 100, HorizontalPlacement = WidgetPlacement.Start }, false, false);
            row1.PackStart(TextEntryNDCG, true, true);

            HBox row2 = new HBox { ExpandHorizontal = true };

            row2.PackStart(new Label { Text = "P10:", MinWidth = 30 }, false, false);
            row2.PackStart(TextEntryP10, true, true);
            row2.PackStart(new Label { Text = "R-Precision:", MarginLeft = 35, MinWidth = 90, HorizontalPlacement = WidgetPlacement.Start }, false, false);
            row2.PackStart(TextEntryRP, true, true);
            row2.PackStart(new Label { Text = "NDCG (Binary):", MarginLeft = 35, MinWidth = 100 }, false, false);
            row2.PackStart(TextEntryNDCGBinary, true, true);

            BoxEvalMetrics.PackStart(row1, false, false);
            BoxEvalMetrics.PackStart(row2, false, false);

            // The plot is created here and stored in myPlot, which later series updates and clears
            // depend on.
            BoxEvalMetrics.PackStart(this.getPlotWidget(), true, true);            

            Content = mainVBox;
            
        }

        /// <summary>
        /// Clears results
        /// </summary>
        private void onButtonClearResultsClicked()
        {
            // Drops both inputs and the low-memory path, so calculate refuses to run until both
            // files are loaded again.
            this.qRelJ = null;
            this.wsResults = null;
            this.FilenameResults = string.Empty;
            this.TextEntryGTLocation.Text = string.Empty;
            this.TextEntryGTLocation.BackgroundColor = this.normalStateColor;
            this.TextEntryResultsLocation.Text = string.Empty;
            this.TextEntryResultsLocation.BackgroundColor = this.normalStateColor;
            this.clearOnlyNumericalResults();
            // Returns the window to its construction height.
            this.Height = 200;
        }

        /// <summary>
        /// Plots the curve values against evenly spaced recall levels: the first value at recall 0
        /// and each next one 0.1 further along.
        /// </summary>
        private void showPRCurve(double[] series)
        {
            // Removes any previous curve first, so the plot holds at most the one series added
            // below.
            myPlot.Model.Series.Clear();
            myPlot.Model.InvalidatePlot(true);

            LineSeries ls = new LineSeries
            {                
                Color = OxyColors.Black,
                MarkerFill = OxyColors.Gray,
                MarkerSize = 2,
                MarkerStroke = OxyColors.Gray,
                MarkerStrokeThickness = 1.5,
                MarkerType = MarkerType.Circle                
            };

            float i = 0;

            foreach (double p in series)
            {
                ls.Points.Add(new DataPoint(i, p));
                // With eleven values, x runs 0, 0.1, ... up to about 1.0; the steps are summed as
                // floats, so later points can sit slightly off the exact tenths.
                i += 0.1f;
            }

            myPlot.Model.Series.Add(ls);
            myPlot.Model.InvalidatePlot(true);
        }

        private PlotView getPlotWidget()
        {
            // Builds the plot view and its model once; later updates only swap series on this
            // model.
            myPlot = new PlotView
            {
                ExpandHorizontal = true,
                ExpandVertical = true,
                HorizontalPlacement = WidgetPlacement.Fill,
                VerticalPlacement = WidgetPlacement.Fill,
                MarginTop = 30
            };

            // Gives the plot a requested height of 300 inside the expanding metrics frame.
            myPlot.HeightRequest = 300;

            PlotModel myModel = new PlotModel { Title = "Precision - Recall Curve" };
            myModel.TitleFontSize = 14;
            myModel.LegendSymbolLength = 24;
            myModel.PlotAreaBorderThickness = new OxyThickness(0);
            myModel.Background = OxyColors.White;
            myModel.PlotAreaBackground = OxyColors.White;

            // Recall axis fixed to 0..1, so curves from different queries share one scale.
            var XAxis = new LinearAxis
            {
                MajorGridlineStyle = LineStyle.LongDash,
                MinorGridlineStyle = LineStyle.Dot,
                Position = AxisPosition.Bottom,
                Title = "Recall",
                AxisTitleDistance = 20,
                Maximum = 1,
                Minimum = 0
            };

            myModel.Axes.Add(XAxis);

            // Precision tops out at 1.05, so points at precision 1 sit just below the upper edge.
            var YAxis = new LinearAxis
            {
                Title = "Precision",
                MajorGridlineStyle = LineStyle.LongDash,
                MinorGridlineStyle = LineStyle.Dot,
                AxisTitleDistance = 20,
                Maximum = 1.05,
                Minimum = 0
            };

            myModel.Axes.Add(YAxis);

            myPlot.Model = myModel;

            return myPlot;
        }

        /// <summary>
        /// Appends one tab-separated row: the title, six metrics in header order, two empty cells,
        /// then the curve values, ending in a newline.
        /// </summary>
        private void copyMetricSet(MultipleQueriesEval.EvalMetricSet myMetrics, string Title, ref StringBuilder sb)
        {
            sb.Append(Title).Append("\t");
            sb.Append(myMetrics.P5.ToString(System.Globalization.CultureInfo.CurrentCulture)).Append("\t");
            sb.Append(myMetrics.P10.ToString(System.Globalization.CultureInfo.CurrentCulture)).Append("\t");
            sb.Append(myMetrics.RPrecision.ToString(System.Globalization.CultureInfo.CurrentCulture)).Append("\t");
            sb.Append(myMetrics.MAP.ToString(System.Globalization.CultureInfo.CurrentCulture)).Append("\t");
            sb.Append(myMetrics.NDCGBinary.ToString(System.Globalization.CultureInfo.CurrentCulture)).Append("\t");
            // The two extra tabs after NDCG line the curve up with the header: the header has an
            // empty cell and the "P - R Graph:" cell, so the first curve value falls under recall
            // 0.
            sb.Append(myMetrics.NDCG.ToString(System.Globalization.CultureInfo.CurrentCulture)).Append("\t\t\t");

            // Values are written at full precision in the current culture, unlike the four-decimal
            // text boxes, so a spreadsheet in the same locale parses them as numbers.
            foreach (float x in myMetrics.PRCurve)
            {
                sb.Append(x.ToString(System.Globalization.CultureInfo.CurrentCulture));
                sb.Append("\t");
            }

            sb.Append("\n");
        }

        /// <summary>
        /// Copies the header, the mean row and, depending on the CopyClipboardMode setting, the
        /// per-query rows to the clipboard as tab-separated text.
        /// </summary>
        protected void OnButtonCopyToClipboardClicked(object sender, EventArgs e)
        {
            // Nothing is copied until a calculation has produced a mean.
            if (this.meanEvaluationResults == null)
            {
                return;
            }

            var sb = new StringBuilder();

            // Header cells, including the trailing colons on the NDCG labels, are written as they
            // should appear in the pasted sheet.
            sb.Append("Query\t").Append("P@5\t").Append("P@10\t").Append("R-Precision\t").Append("MAP\t").Append("NDCG (Binary):\t").Append("NDCG:\t").Append("\tP - R Graph:\t");

            foreach (double d in new double[] { 0, 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1 })
            {
                sb.Append(d.ToString(System.Globalization.CultureInfo.CurrentCulture));
                sb.Append("\t");
            }

            sb.Append("\n");

            this.copyMetricSet(this.meanEvaluationResults, "ALL QUERIES", ref sb);

            // Mode 1 copies only the ALL QUERIES row; any other value adds one row per query.
            if (GalnoVio.Properties.Settings.Default.CopyClipboardMode != 1)
            {
                // Rows follow the dictionary's enumeration order, not the sorted order of the
                // combo box.
                foreach (var s in this.evaluationResults)
                {
                    this.copyMetricSet(s.Value, s.Key, ref sb);
                }
            }

            // The whole table goes to the clipboard in a single call.
            Clipboard.SetText(sb.ToString());
        }

        /// <summary>
        /// Enable or disable buttons
        /// </summary>
        /// <param name="IsEnable"></param>
        private void changeButtonsCondition(bool IsEnable)
        {
            // Covers every button that loads, calculates, copies or clears, so none can start
            // while an async load is running.
            this.buttonCalcEvalMetrics.Sensitive = IsEnable;
            this.buttonClearResults.Sensitive = IsEnable;
            this.buttonCopyClip.Sensitive = IsEnable;
            this.buttonLoadGT.Sensitive = IsEnable;
            this.buttonLoadResults.Sensitive = IsEnable;
        }

        /// <summary>
        /// Resets the metric boxes, combo and plot but leaves the loaded inputs and the computed
        /// result sets alone.
        /// </summary>
        private void clearOnlyNumericalResults()
        {
            this.labelMAP.Text = "MAP:";
            this.TextEntryMAP.Text = string.Empty;
            this.TextEntryP5.Text = string.Empty;
            this.TextEntryP10.Text = string.Empty;
            this.TextEntryRP.Text = string.Empty;
            this.TextEntryNDCG.Text = string.Empty;
            this.TextEntryNDCGBinary.Text = string.Empty;
            // Emptying the combo forces a new calculation before any query can be picked again.
            this.comboQuery.Items.Clear();

            // Redraws the plot without a series so the old curve disappears.
            myPlot.Model.Series.Clear();
            myPlot.Model.InvalidatePlot(true);
        }

        /// <summary>
        /// Asks for a judgements file, deserializes it, and colours the path entry green on success
        /// or orange-red on failure.
        /// </summary>
        protected void OnButtonLoadJudgementsClicked(object sender, EventArgs e)
        {
            var dlg = new OpenFileDialog("Choose Results XML File");
            dlg.Filters.Add(this.XMLFilter);
            dlg.Filters.Add(this.AllFilter);

            if (dlg.Run())
            {
                string Filename = dlg.FileName;

                try
                {
                    this.TextEntryGTLocation.Text = Filename;
                    // The path is shown before parsing, so it stays visible even when parsing
                    // fails.
                    this.qRelJ = VCGXMLFormats.DeserializeFromXML<VCGXMLFormats.QueryRelevanceJudgements>(Filename);
                    this.TextEntryGTLocation.BackgroundColor = Colors.LightGreen;
                }
                catch
                {
                    MessageDialog.ShowError(this, "Error reading from the XML file. It is not in right format!");
                    // A failed load drops any earlier judgements, so calculate cannot run against
                    // a stale file.
                    this.qRelJ = null;
                    this.TextEntryGTLocation.BackgroundColor = Colors.OrangeRed;
                }
                finally
                {
                    // Runs whatever the outcome, because numbers shown for the old judgements no
                    // longer match.
                    this.clearOnlyNumericalResults();
                }
            }
        }

        /// <summary>
        /// Synchronous results loader, used when UseAsync is off.
        /// </summary>
        protected void OnButtonLoadResultsClicked(object sender, EventArgs e)
        {
            var dlg = new OpenFileDialog("Choose Results XML File");
            dlg.Filters.Add(this.XMLFilter);
            dlg.Filters.Add(this.AllFilter);

            if (dlg.Run())
            {
                string filename = dlg.FileName;

                try
                {
                    // In low-memory mode only the path is kept; nothing is parsed until calculate,
                    // so this branch turns the entry green even for a malformed file.
                    if (GalnoVio.Properties.Settings.Default.LowMemory)
                    {
                        this.FilenameResults = filename;
                    }
                    else
                    {
                        // Full deserialization happens here; a parse failure lands in the catch
                        // below.
                        this.wsResults = VCGXMLFormats.DeserializeFromXML<VCGXMLFormats.RelevanceListings>(filename);
                    }

                    this.TextEntryResultsLocation.BackgroundColor = Colors.LightGreen;
                }
                catch
                {
                    MessageDialog.ShowError(this, "Error reading from the XML file. It is not in right format!");
                    this.wsResults = null;
                    this.TextEntryResultsLocation.BackgroundColor = Colors.OrangeRed;
                }
                finally
                {
                    // The chosen path is shown in both the success and the failure case.
                    this.TextEntryResultsLocation.Text = filename;
                    this.clearOnlyNumericalResults();
                }
            }
        }

        /// <summary>
        /// Async results loader: it keeps the UI responsive by running the read on a background
        /// task, with the buttons disabled until it ends.
        /// </summary>
        protected async void OnButtonLoadResultsClickedAsync(object sender, EventArgs e)
        {
            var dlg = new OpenFileDialog("Choose Results XML File");
            dlg.Filters.Add(this.XMLFilter);
            dlg.Filters.Add(this.AllFilter);

            if (dlg.Run())
            {
                string filename = dlg.FileName;

                try
                {
                    // Buttons are disabled before the await, so a second load or a calculation
                    // cannot overlap this read.
                    this.changeButtonsCondition(false);
                    this.TextEntryResultsLocation.Text = "Reading... Please Wait!";
                    this.TextEntryResultsLocation.BackgroundColor = this.normalStateColor;
                    
                    // LongRunning on the default scheduler keeps a possibly long read off the UI
                    // thread; an exception thrown inside the task is rethrown at this await and
                    // reaches the catch below.
                    await Task.Factory.StartNew(() =>
                    {
                        // The setting is read inside the task, at the moment the read runs.
                        if (GalnoVio.Properties.Settings.Default.LowMemory)
                        {
                            // We just save location for now to do low memory process
                            this.FilenameResults = filename;
                        }
                        else
                        {
                            this.wsResults = VCGXMLFormats.DeserializeFromXML<VCGXMLFormats.RelevanceListings>(filename);
                        }
                    }, System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

                    this.TextEntryResultsLocation.Text = filename;
                    this.TextEntryResultsLocation.BackgroundColor = Colors.LightGreen;
                }
                catch
                {
                    // Runs back on the UI context after the await, so the dialog and colour change
                    // happen on the UI thread.
                    MessageDialog.ShowError(this, "Error reading from the XML file. It is not in right format!");
                    this.wsResults = null;
                    this.TextEntryResultsLocation.BackgroundColor = Colors.OrangeRed;
                }
                finally
                {
                    // The finally restores the real path over the "Reading..." text in both
                    // outcomes, clears old numbers and re-enables the buttons.
                    this.TextEntryResultsLocation.Text = filename;
                    this.clearOnlyNumericalResults();
                    this.changeButtonsCondition(true);
                }
            }
        }

        /// <summary>
        /// Refills the combo with ALL followed by the sorted query ids, then selects ALL, which
        /// shows the mean through the selection handler.
        /// </summary>
        private void showResults()
        {
            frameResults.Visible = true;

            // Default string ordering, so for example "q10" comes before "q2".
            var myKeys = evaluationResults.Keys.OrderBy(x => x);

            this.comboQuery.Items.Clear();
            this.comboQuery.Items.Add("ALL");

            foreach (string s in myKeys)
            {
                this.comboQuery.Items.Add(s);
            }

            // Setting index 0 raises SelectionChanged, which fills the text boxes and plot with
            // the mean.
            this.comboQuery.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows one query's metrics; the id must be a key of evaluationResults, which holds
        /// because the combo is filled from those keys.
        /// </summary>
        private void showResultbyQuery(string queryid)
        {
            this.labelMAP.Text = "AP:";
            // Each value is shown with four decimals in the current culture, for example 0.73456
            // becomes 0.7346, with a comma separator in locales that use one.
            this.TextEntryMAP.Text = this.evaluationResults[queryid].MAP.ToString("0.0000", System.Globalization.CultureInfo.CurrentCulture);
            this.TextEntryP5.Text = this.evaluationResults[queryid].P5.ToString("0.0000", System.Globalization.CultureInfo.CurrentCulture);
            this.TextEntryP10.Text = this.evaluationResults[queryid].P10.ToString("0.0000", System.Globalization.CultureInfo.CurrentCulture);
            this.TextEntryRP.Text = this.evaluationResults[queryid].RPrecision.ToString("0.0000", System.Globalization.CultureInfo.CurrentCulture);
            this.TextEntryNDCG.Text = this.evaluationResults[queryid].NDCG.ToString("0.0000", System.Globalization.CultureInfo.CurrentCulture);
            this.TextEntryNDCGBinary.Text = this.evaluationResults[queryid].NDCGBinary.ToString("0.0000", System.Globalization.CultureInfo.CurrentCulture);            

            // The stored curve values are converted to doubles for the plot.
            this.showPRCurve(this.evaluationResults[queryid].PRCurve.Select(Convert.ToDouble).ToArray());
        }

        /// <summary>
        /// Shows the mean over all queries; it relies on meanEvaluationResults being set before
        /// showResults selects ALL.
        /// </summary>
        private void showResultbyQuery()
        {
            this.labelMAP.Text = "MAP:";
            // The label reads MAP for the mean and AP for a single query.
            this.TextEntryMAP.Text = this.meanEvaluationResults.MAP.ToString("0.0000", System.Globalization.CultureInfo.CurrentCulture);
            this.TextEntryP5.Text = this.meanEvaluationResults.P5.ToString("0.0000", System.Globalization.CultureInfo.CurrentCulture);
            this.TextEntryP10.Text = this.meanEvaluationResults.P10.ToString("0.0000", System.Globalization.CultureInfo.CurrentCulture);
            this.TextEntryRP.Text = this.meanEvaluationResults.RPrecision.ToString("0.0000", System.Globalization.CultureInfo.CurrentCulture);
            this.TextEntryNDCG.Text = this.meanEvaluationResults.NDCG.ToString("0.0000", System.Globalization.CultureInfo.CurrentCulture);
            this.TextEntryNDCGBinary.Text = this.meanEvaluationResults.NDCGBinary.ToString("0.0000", System.Globalization.CultureInfo.CurrentCulture);

            this.showPRCurve(this.meanEvaluationResults.PRCurve.Select(Convert.ToDouble).ToArray());
        }
    }
}
