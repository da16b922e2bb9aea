/*
 * Drives the preview window through its own controls. OnForm polls the open forms on a WinForms
 * timer; once a matching form is visible, it runs an action on it, records any exception and
 * closes the form. The tests set these callbacks up before the call that shows the preview. After
 * that call returns, they read the returned function, so an exception raised inside the callback
 * fails the test.
 */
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
        // Runs action on the first open form that matches once it shows, then closes it.
        static Func<Exception> OnForm(Func<Form, bool> match, Action<Form> action)
        {
            Exception failure = null;
            // A System.Windows.Forms timer ticks on the thread's message loop, so the callback
            // runs on the same thread as the form it finds.
            Timer timer = new Timer();
            timer.Interval = 300;
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(match);
                // If the form is not open or not yet shown, the handler waits for the next tick,
                // 300 ms later.
                if (form == null || !form.Visible)
                    return;
                // Disposing stops the timer, so the action runs at most once, even if the form
                // stays open.
                timer.Dispose();
                try
                {
                    action(form);
                }
                catch (Exception e)
                {
                    // The exception is kept for the test to read, because the handler runs inside
                    // the message loop rather than in the test method.
                    failure = e;
                }
                form.Close();
            };
            timer.Start();
            // The function returns null both when the action has not run and when it ran without
            // throwing.
            return () => failure;
        }

        // Runs action on the preview's toolbar once the preview is open, then closes it.
        static Func<Exception> OnPreview(Action<Form, ToolStripItemCollection> action)
        {
            // Single throws unless there is exactly one viewer and one toolbar; OnForm then stores
            // that exception as the failure.
            return OnForm(f => f is PreviewDialog, form =>
                action(form, form.Controls.OfType<CrystalReportViewer>().Single().Controls.OfType<ToolStrip>().Single().Items));
        }

        static ToolStripItem[] PrintButtons(ToolStripItemCollection items)
        {
            // Returns the items whose ImageIndex is 6, in toolbar order; the tests click the first
            // one.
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
                // Exactly one visible item with ImageIndex 8 must exist, and its text is checked
                // to be Export.
                export = items.Cast<ToolStripItem>().Single(i => i.Available && i.ImageIndex == 8).Text;
                ToolStripItem[] print = PrintButtons(items);
                copy = items.IndexOf(print[0]);
                stock = items.IndexOf(print[1]);
                print[0].PerformClick();
            });
            // With both flags true, Preview returns true here after the first print item has been
            // clicked.
            Assert.True(report.Preview(true, true));
            Assert.Null(failure());
            Assert.Equal("Orders", title);
            Assert.Equal("Export", export);
            // The clicked print item sits directly before the other one in the toolbar.
            Assert.Equal(stock - 1, copy);

            report.Output = V8CrOutput.toPreview;
            // With Output set to toPreview, Execute opens the same preview; clicking print there
            // writes a job to the console.
            failure = OnPreview((form, items) => PrintButtons(items)[0].PerformClick());
            Assert.StartsWith("Print job: ", Printed(() => report.Execute())[0]);
            Assert.Null(failure());
        }

        [Fact]
        public void AllPagesInPrinterSetupReplacesAStoredPageRange()
        {
            GaltaVex.CrystalNET report = Open();
            report.PrinterSettings.FromPage = 2;
            report.PrinterSettings.ToPage = 2;
            Func<Exception> setup = null;

            report.Output = V8CrOutput.toPreview;
            Func<Exception> failure = OnPreview((form, items) =>
            {
                // This is set up inside the preview callback, so its timer is already polling when
                // the Printer Setup click opens the Print dialog.
                setup = OnForm(f => f.Text == "Print", dialog =>
                {
                    // Picks All in the dialog's page-range group, then presses its accept button.
                    dialog.Controls.OfType<GroupBox>().SelectMany(g => g.Controls.OfType<RadioButton>()).Single(r => r.Text == "&All").Checked = true;
                    ((Button)dialog.AcceptButton).PerformClick();
                });
                items.Cast<ToolStripItem>().Single(i => i.ToolTipText == "Printer Setup").PerformClick();
                PrintButtons(items)[0].PerformClick();
            });
            // The stored range 2-2 gives way to all three pages.
            Assert.Contains("Pages: 1-3", Printed(() => report.Execute()));
            Assert.Null(failure());
            Assert.Null(setup());
        }

        [Fact]
        public void APreviewWithoutAllowPrintAndAllowExportHasNoPrintOrExportButton()
        {
            GaltaVex.CrystalNET report = Open();
            string[] shown = null;

            Func<Exception> failure = OnPreview((form, items) =>
                shown = items.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Text + i.ToolTipText).ToArray());
            // With both flags false, Preview returns false.
            Assert.False(report.Preview(false, false));
            Assert.Null(failure());
            // Each entry is Text followed by ToolTipText, so only a blank item and the page-count
            // item, reading "3 pagesPage count", stay visible.
            Assert.Equal(new[] { "", "3 pagesPage count" }, shown);
        }
    }
}
