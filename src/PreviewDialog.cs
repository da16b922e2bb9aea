/*
 * Shows a Crystal Reports document in a maximized viewer form and replaces the viewer's own print
 * and export toolbar buttons with look-alike buttons wired to this form. The constructor takes a
 * client document, whose ReportSource the viewer displays, and a ReportDocument; both are passed
 * to Utils.Export. On load, if printing is allowed, the stock print button's replacement closes
 * the form with printPressed set, and an added printer setup button edits the shared
 * printerSettings object in place. If export is allowed, a save dialog picks the file, and its
 * filter index picks the format. printerSettings must be assigned before the printer setup button
 * is clicked.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.ReportDefModel;
using CrystalDecisions.Windows.Forms;

namespace GaltaVex
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class PreviewDialog : System.Windows.Forms.Form
	{
		private ISCDReportClientDocument rcd;
		private ReportDocument crpe;
		private CrystalReportViewer crystalReportViewer;
		internal V8PrinterSettings printerSettings;
		private bool _printPressed;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ImageList AddButtonsImageList;

        private string _defaultExportFolder = "";

		public PreviewDialog(object aRep, ReportDocument aCrpe, bool AllowPrint, bool AllowExport, string defaultExportFolder)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			crpe = aCrpe;
			// The cast throws InvalidCastException unless aRep implements
			// ISCDReportClientDocument.
			rcd = (ISCDReportClientDocument)aRep;
			// Both flags are read again in PreviewDialog_Load to decide which buttons to replace,
			// and are cleared there afterwards.
			crystalReportViewer.ShowPrintButton = AllowPrint;
			crystalReportViewer.ShowExportButton = AllowExport;
			crystalReportViewer.ReportSource = rcd.ReportSource;
            _defaultExportFolder = defaultExportFolder;
		}
		
		private void ConfigureCrystalReports()
		{
		}

        /// <summary>
        /// Inserts a copy of the first item with the given image index in each viewer ToolStrip, at
        /// that item's position so it appears in its place. The copy keeps size, spacing, text and
        /// image but raises prc on click. The original stays in the strip.
        /// </summary>
        private void replaceButton(int imageIndex, EventHandler prc)
        {
            // Only direct children of the viewer are searched, so a ToolStrip nested deeper is not
            // found and nothing is replaced.
            foreach (Control ctr in crystalReportViewer.Controls)
            {
                if (ctr is ToolStrip)
                {
                    int index = 0;
                    foreach (ToolStripItem tsi in ((ToolStrip)ctr).Items)
                    {
                        ToolStripButton tb = null;
                        if (tsi.ImageIndex == imageIndex)
                        {
                            tb = new ToolStripButton();
                            // This cast throws if the matching item is not a ToolStripButton.
                            ToolStripButton atb = (ToolStripButton)tsi;

                            tb.Size = atb.Size;
                            tb.Padding = atb.Padding;
                            tb.Margin = atb.Margin;
                            tb.TextImageRelation = atb.TextImageRelation;
                            tb.Text = atb.Text;
                            tb.ToolTipText = atb.ToolTipText;
                            tb.ImageScaling = atb.ImageScaling;
                            tb.ImageAlign = atb.ImageAlign;
                            tb.ImageIndex = atb.ImageIndex;

                            tb.Click += prc;
                            ((ToolStrip)ctr).Items.Insert(index, tb);
                            // Leaving the loop is required, since inserting into Items while
                            // enumerating it would make the foreach throw.
                            break;
                        }
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a button at position 1 of each ToolStrip directly under the viewer, always showing
        /// image 0 of AddButtonsImageList.
        /// </summary>
        private void addButton(int imageIndex, EventHandler prc, string hint)
        {
            foreach (Control ctr in crystalReportViewer.Controls)
            {
                if (ctr is ToolStrip)
                {
                    ToolStripButton tb = new ToolStripButton();
                    tb.Image = this.AddButtonsImageList.Images[0];
                    tb.ToolTipText = hint;
                    tb.Click += prc;
                    ((ToolStrip)ctr).Items.Insert(1, tb);
                }
            }
        }

		private void PreviewDialog_Load(object sender, System.EventArgs e)
		{
			ConfigureCrystalReports();

			// Each flag is cleared only after its copy is inserted, so the viewer hides its own
			// button while the copy stays visible.
			if (crystalReportViewer.ShowPrintButton == true)
			{
                replaceButton(6, new EventHandler(this.Print_Click));
				crystalReportViewer.ShowPrintButton = false;

				this.addButton(0, new System.EventHandler(this.PrintSelect_Click), "Printer Setup");
			}

            if (crystalReportViewer.ShowExportButton == true)
            {
                replaceButton(8, new EventHandler(this.Export_Click));
                crystalReportViewer.ShowExportButton = false;
            }
        }

		public bool printPressed
		{
			get
			{
				return _printPressed;
			}
		}

		/// <summary>
		/// The flag is set before Close so it already reads true once the form has closed.
		/// </summary>
		private void Print_Click(object sender, System.EventArgs e)
		{
			_printPressed = true;
			this.Close();
			return;
		}

		/// <summary>
		/// Edits printerSettings in place, so changes reach whoever else holds that object.
		/// </summary>
		private void PrintSelect_Click(object sender, System.EventArgs e)
		{
			PrintDialog pd = new PrintDialog();

			pd.AllowCurrentPage = false;
			pd.AllowPrintToFile = false;
			pd.AllowSomePages = true;

			pd.PrinterSettings.PrinterName = this.printerSettings.PrinterName;
			pd.PrinterSettings.Collate = this.printerSettings.Collate;
			// Copies is narrowed to short for PrinterSettings.
			pd.PrinterSettings.Copies = (short)this.printerSettings.Copies;

			// A ToPage of UInt16.MaxValue marks all pages; any other value shows as a page range.
			if (this.printerSettings.ToPage == UInt16.MaxValue)
			{
				pd.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.AllPages;
			}
			else
			{
				pd.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.SomePages;
				pd.PrinterSettings.FromPage = this.printerSettings.FromPage;
				pd.PrinterSettings.ToPage = this.printerSettings.ToPage;
			}

			// Cancel leaves printerSettings unchanged.
			if (pd.ShowDialog() == DialogResult.OK)
			{
				this.printerSettings.PrinterName = pd.PrinterSettings.PrinterName;
				if(pd.PrinterSettings.PrintRange != System.Drawing.Printing.PrintRange.AllPages)
				{
					// A From page of 0 is stored as 1.
					this.printerSettings.FromPage = Math.Max(1,pd.PrinterSettings.FromPage);
					this.printerSettings.ToPage = pd.PrinterSettings.ToPage;
				}
				else
				{
					// All pages are stored as the range from 1 to the all-pages marker.
					this.printerSettings.FromPage = 1;
					this.printerSettings.ToPage = UInt16.MaxValue;
				}
				this.printerSettings.Collate = pd.PrinterSettings.Collate;
				this.printerSettings.Copies = pd.PrinterSettings.Copies;
			}
			return;
		}

		private void Export_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog saveFileDialog = new SaveFileDialog();

			saveFileDialog.Filter =   "Crystal Reports (*.rpt)|*.rpt" +
                                    "|PDF (*.pdf)|*.pdf" +
									"|Microsoft Excel (97-2003) (*.xls)|*.xls" +
									"|Microsoft Excel (97-2003) Data Only(*.xls)|*.xls" +
									"|Microsoft Word (97-2003) (*.doc)|*.doc" +
									"|Microsoft Word (97-2003) - Editable (*.rtf)|*.rtf" +
									"|Rich Text Format RTF (*.rtf)|*.rtf" + 
									"|XML (*.xml)|*.xml" + 
									"|HTML 4.0 (*.htm)|*.htm" +
									"|Text (*.txt)|*.txt";

			saveFileDialog.Title = "Export Report";
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.AddExtension = true;
			saveFileDialog.CheckPathExists = true;
			saveFileDialog.InitialDirectory = _defaultExportFolder;
			saveFileDialog.RestoreDirectory = true;

			// Stays Crystal Reports format if the filter index matches no case.
			CrReportExportFormatEnum resultFormat = CrReportExportFormatEnum.crReportExportFormatCrystalReports; 
          
			if(saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				// FilterIndex is 1-based in the order of the Filter entries, so choosing Text
				// gives 10; the two .rtf entries differ only by index.
				switch (saveFileDialog.FilterIndex)
				{
					case 1 :
						resultFormat = CrReportExportFormatEnum.crReportExportFormatCrystalReports;
						break;
					case 2 :
						resultFormat = CrReportExportFormatEnum.crReportExportFormatPDF;
						break;
					case 3 :
						resultFormat = CrReportExportFormatEnum.crReportExportFormatMSExcel;
						break;
					case 4 :
						resultFormat = CrReportExportFormatEnum.crReportExportFormatRecordToMSExcel;
						break;
					case 5 :
						resultFormat = CrReportExportFormatEnum.crReportExportFormatMSWord;
						break;
					case 6 :
						resultFormat = CrReportExportFormatEnum.crReportExportFormatEditableRTF;
						break;
					case 7 :
						resultFormat = CrReportExportFormatEnum.crReportExportFormatRTF;
						break;
					case 8 :
						resultFormat = CrReportExportFormatEnum.crReportExportFormatXML;
						break;
					case 9 :
						resultFormat = CrReportExportFormatEnum.crReportExportFormatHTML40;
						break;
					case 10 :
						resultFormat = CrReportExportFormatEnum.crReportExportFormatText;
						break;
				}

		        // Page navigator and separate pages are turned off, which matters only when the
		        // chosen format is HTML.
		        V8ExportOptions options = new V8ExportOptions();
		        options.HtmlPageNavigator = false;
		        options.HtmlSeparatePages = false;
                Utils.Export(rcd, crpe, resultFormat, options, saveFileDialog.FileName);
			}
		}

		private void PreviewDialog_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// KeyPreview is set, so the form sees the Escape key before the viewer does.
			if(e.KeyChar == (char)Keys.Escape)
			{
				this.Close();
			}
		}
        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit dispose, not from a finalizer.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PreviewDialog));
            this.crystalReportViewer = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            this.AddButtonsImageList = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // crystalReportViewer
            // 
            this.crystalReportViewer.ActiveViewIndex = -1;
            this.crystalReportViewer.AutoSize = true;
            this.crystalReportViewer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.crystalReportViewer.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.crystalReportViewer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.crystalReportViewer.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.crystalReportViewer.Location = new System.Drawing.Point(0, 0);
            this.crystalReportViewer.Name = "crystalReportViewer";
            this.crystalReportViewer.ReuseParameterValuesOnRefresh = true;
            this.crystalReportViewer.ShowCloseButton = false;
            this.crystalReportViewer.ShowRefreshButton = false;
            this.crystalReportViewer.Size = new System.Drawing.Size(665, 439);
            this.crystalReportViewer.TabIndex = 0;
            this.crystalReportViewer.ToolPanelView = CrystalDecisions.Windows.Forms.ToolPanelViewType.None;
            // 
            // AddButtonsImageList
            // 
            this.AddButtonsImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("AddButtonsImageList.ImageStream")));
            this.AddButtonsImageList.TransparentColor = System.Drawing.Color.White;
            this.AddButtonsImageList.Images.SetKeyName(0, "TDPrintBatchBitBtn1.bmp");
            // 
            // PreviewDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(665, 439);
            this.Controls.Add(this.crystalReportViewer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "PreviewDialog";
            this.Text = "Preview";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.PreviewDialog_Load);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.PreviewDialog_KeyPress);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
