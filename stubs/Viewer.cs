// A plain stand-in for the Crystal Reports runtime, not the engine's viewer: a toolbar with the
// stock buttons over a read-only text box that shows the rendering of the report source.
using System.Drawing;
using System.Windows.Forms;
using CrystalDecisions.ReportAppServer.ClientDoc;

namespace CrystalDecisions.Windows.Forms
{
    public enum ToolPanelViewType { None }

    public class CrystalReportViewer : UserControl
    {
        private ToolStripButton exportButton = StockButton("Export", "Export Report", 8);
        private ToolStripButton printButton = StockButton("Print", "Print Report", 6);
        private ToolStripLabel pagesLabel = new ToolStripLabel();
        private TextBox text = new TextBox();
        private object reportSource;

        public CrystalReportViewer()
        {
            ToolStrip toolStrip = new ToolStrip();
            pagesLabel.ToolTipText = "Page count";
            toolStrip.Items.AddRange(new ToolStripItem[] { exportButton, printButton, new ToolStripSeparator(), pagesLabel });
            text.Multiline = true;
            text.ReadOnly = true;
            text.TabStop = false;
            text.ScrollBars = ScrollBars.Both;
            text.Dock = DockStyle.Fill;
            text.Font = new Font(FontFamily.GenericMonospace, 10);
            Controls.Add(text);
            Controls.Add(toolStrip);
        }

        // The stock buttons do nothing of their own: the preview dialog puts its copies in their place.
        private static ToolStripButton StockButton(string text, string toolTipText, int imageIndex)
        {
            ToolStripButton button = new ToolStripButton(text);
            button.ToolTipText = toolTipText;
            button.ImageIndex = imageIndex;
            return button;
        }

        /// <summary>
        /// These properties are only stored and have no effect here, unlike on the real viewer.
        /// </summary>
        public int ActiveViewIndex { get; set; }
        public bool ReuseParameterValuesOnRefresh { get; set; }
        public bool ShowCloseButton { get; set; }
        public bool ShowRefreshButton { get; set; }
        public ToolPanelViewType ToolPanelView { get; set; }

        public bool ShowPrintButton
        {
            get { return printButton.Available; }
            set { printButton.Available = value; }
        }

        public bool ShowExportButton
        {
            get { return exportButton.Available; }
            set { exportButton.Available = value; }
        }

        public object ReportSource
        {
            get { return reportSource; }
            set
            {
                reportSource = value;
                // Only a ReportClientDocument passes this cast; the real viewer also takes a
                // ReportDocument or a report file path.
                ReportClientDocument document = (ReportClientDocument)value;
                text.Text = document.Render();
                pagesLabel.Text = document.GetLastPageNumber(null) + " pages";
            }
        }
    }
}
