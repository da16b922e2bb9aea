using System;
using System.Linq;
using System.Windows.Forms;
using CrystalDecisions.Windows.Forms;
using GaltaVex;
using Xunit;
using static CrystalNET.Tests.Reports;

namespace CrystalNET.Tests
{
    public class PreviewTests
    {
        // Runs action on the preview's toolbar once the preview is open, then closes it.
        static Func<Exception> OnPreview(Action<Form, ToolStripItemCollection> action)
        {
            Exception failure = null;
            Timer timer = new Timer();
            timer.Interval = 300;
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.OfType<PreviewDialog>().FirstOrDefault();
                if (form == null || !form.Visible)
                    return;
                timer.Dispose();
                try
                {
                    action(form, form.Controls.OfType<CrystalReportViewer>().Single().Controls.OfType<ToolStrip>().Single().Items);
                }
                catch (Exception e)
                {
                    failure = e;
                }
                form.Close();
            };
            timer.Start();
            return () => failure;
        }

        static ToolStripItem[] PrintButtons(ToolStripItemCollection items)
        {
            return items.Cast<ToolStripItem>().Where(i => i.ImageIndex == 6).ToArray();
        }

        [Fact]
        public void PrintInThePreviewClosesItAndPrints()
        {
            GaltaVex.CrystalNET report = Open();
            report.setPreviewDesc("Orders");
            string title = null, export = null;
            int copy = -1, stock = -1;

            Func<Exception> failure = OnPreview((form, items) =>
            {
                title = form.Text;
                export = items.Cast<ToolStripItem>().Single(i => i.Available && i.ImageIndex == 8).Text;
                ToolStripItem[] print = PrintButtons(items);
                copy = items.IndexOf(print[0]);
                stock = items.IndexOf(print[1]);
                print[0].PerformClick();
            });
            Assert.True(report.Preview(true, true));
            Assert.Null(failure());
            Assert.Equal("Orders", title);
            Assert.Equal("Export", export);
            Assert.Equal(stock - 1, copy);

            report.Output = V8CrOutput.toPreview;
            failure = OnPreview((form, items) => PrintButtons(items)[0].PerformClick());
            Assert.StartsWith("Print job: ", Printed(() => report.Execute())[0]);
            Assert.Null(failure());
        }

        [Fact]
        public void APreviewWithoutAllowPrintAndAllowExportHasNoPrintOrExportButton()
        {
            GaltaVex.CrystalNET report = Open();
            string[] shown = null;

            Func<Exception> failure = OnPreview((form, items) =>
                shown = items.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Text + i.ToolTipText).ToArray());
            Assert.False(report.Preview(false, false));
            Assert.Null(failure());
            Assert.Equal(new[] { "", "3 pagesPage count" }, shown);
        }
    }
}
