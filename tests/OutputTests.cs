/*
 * Exercises the report's output paths: Export in each format, Execute driven by Output and
 * ExportOptions, HTML export with single or separate pages, and Print. The assertions read back
 * the exported text or the lines printed to the console. Those lines record the format, parameter
 * values, table locations, selection formulas, page range and paper options that the report held
 * when it ran.
 */
using System;
using System.IO;
using CrystalDecisions.ReportAppServer.ReportDefModel;
using GaltaVex;
using Xunit;
using static CrystalNET.Tests.Reports;

namespace CrystalNET.Tests
{
    public class OutputTests
    {
        [Fact]
        public void ExportWritesEachFormatWithTheReportAsSet()
        {
            GaltaVex.CrystalNET report = new GaltaVex.CrystalNET();
            // The first two arguments appear in the export as the server and user of every
            // relocated table.
            report.Init("ORCL", "scott", "tiger");
            report.ReportName = Sample;
            report.setParameter("Region", "EMEA", false);
            report.RecordSelectionFormula = "{O.REGION} = 'EMEA'";
            // One temporary file serves every format; each export overwrites it before it is read.
            string fileName = Path.GetTempFileName();

            // This walks every value of the enum, so a format added later is covered too. NoFormat
            // and HTML40 are skipped here because the next two tests handle them.
            foreach (V8ExportFormatType format in Enum.GetValues(typeof(V8ExportFormatType)))
            {
                if (format == V8ExportFormatType.NoFormat || format == V8ExportFormatType.HTML40)
                    continue;
                report.Export(format, fileName);
                string[] text = File.ReadAllLines(fileName);
                // The first line names the format as its enum name prefixed with
                // crReportExportFormat; for example, PDF gives crReportExportFormatPDF.
                Assert.Equal("Export format: crReportExportFormat" + format, text[0]);
                Assert.Contains("Parameter Region: EMEA", text);
                // After Init, the table is expected to be qualified with the user in upper case as
                // owner, and to carry the server and user.
                Assert.Contains("Table O: SCOTT.ORDERS, server ORCL, user scott", text);
                Assert.Contains("Record selection: {O.REGION} = 'EMEA'", text);
            }
        }

        [Fact]
        public void ExportWithNoFormatThrowsAndExecuteExportsWithTheExportOptions()
        {
            GaltaVex.CrystalNET report = Open();
            string fileName = Path.GetTempFileName();

            Exception e = Assert.Throws<Exception>(() => report.Export(V8ExportFormatType.NoFormat, fileName));
            // NoFormat shows up in the message as its numeric value, -1.
            Assert.Equal("No such export format: -1", e.Message);
            // With Output set to toExport, Execute takes the format and file name from
            // ExportOptions instead of arguments, and returns true on success.
            report.Output = V8CrOutput.toExport;
            report.ExportOptions.FileType = V8ExportFormatType.PDF;
            report.ExportOptions.FileName = fileName;
            Assert.True(report.Execute());
            Assert.Equal("Export format: crReportExportFormatPDF", File.ReadAllLines(fileName)[0]);
        }

        [Fact]
        public void HtmlExportMovesThePagesUpWithTheUtf8MetaTag()
        {
            GaltaVex.CrystalNET report = Open();
            report.setParameter("Region", "EMEA", false);
            string single = Directory.CreateDirectory(Path.GetTempFileName() + ".d").FullName;
            string separate = Directory.CreateDirectory(Path.GetTempFileName() + ".d").FullName;

            // With false, all pages go into out.html; the loop below exports twice to that same
            // name.
            report.ExportOptions.HtmlSeparatePages = false;
            // An image the engine writes beside the pages goes to the images folder, and a second
            // export to the same name replaces the page and the image.
            string images = Path.Combine(single, "sample", "images");
            foreach (string image in new[] { "first", "second" })
            {
                // Before each export, the images folder is made inside a sample subfolder;
                // afterwards the assertions expect only images and out.html directly in the target
                // folder.
                Directory.CreateDirectory(images);
                File.WriteAllText(Path.Combine(images, "logo.gif"), image);
                report.Export(V8ExportFormatType.HTML40, Path.Combine(single, "out.html"));
            }
            report.ExportOptions.HtmlSeparatePages = true;
            report.Export(V8ExportFormatType.HTML40, Path.Combine(separate, "out.html"));

            string[] entries = Directory.GetFileSystemEntries(single);
            Array.Sort(entries);
            // The sample subfolder is gone, and its images folder sits beside the page.
            Assert.Equal(new[] { "images", "out.html" }, Array.ConvertAll(entries, Path.GetFileName));
            // The second export's image replaced the first one's.
            Assert.Equal("second", File.ReadAllText(Path.Combine(single, "images", "logo.gif")));
            string[] pages = Directory.GetFileSystemEntries(separate);
            Array.Sort(pages);
            // With separate pages, each of the three pages gets its number appended to the base
            // name, from out1 to out3.
            Assert.Equal(new[] { "out1.html", "out2.html", "out3.html" }, Array.ConvertAll(pages, Path.GetFileName));
            string html = File.ReadAllText(pages[1]);
            // Each page begins with an opening html and head tag and a meta tag declaring UTF-8,
            // all separated by '\n'.
            Assert.StartsWith("<html>\n<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">\n", html);
            Assert.Contains("Parameter Region: EMEA", html);
        }

        [Fact]
        public void PrintSendsTheJobWithThePrinterSettingsAndPaperOptions()
        {
            GaltaVex.CrystalNET report = Open();
            report.PrinterSettings.PrinterName = "Office";
            report.PrinterSettings.Copies = 2;
            report.PrinterSettings.Collate = true;
            report.PrintOptions.PaperSize = CrPaperSizeEnum.crPaperSizeA4;
            report.PrintOptions.PaperOrientation = CrPaperOrientationEnum.crPaperOrientationLandscape;
            report.PrintOptions.CustomPaperSource = CrPaperSourceEnum.crPaperSourceManual;
            // A value set through CustomPaperSource is read back through PaperSource.
            Assert.Equal(CrPaperSourceEnum.crPaperSourceManual, report.PrintOptions.PaperSource);

            string[] job = Printed(() => Assert.True(report.Print()));
            // The job name is a 36-character lowercase hyphenated id, followed by an underscore
            // and the report's file name.
            Assert.Matches("^Print job: [0-9a-f-]{36}_sample.rpt$", job[0]);
            Assert.Equal(new[] { "Printer: Office", "Pages: 1-3", "Copies: 2, collated: True",
                "Paper: crPaperSizeA4, crPaperOrientationLandscape, crPaperSourceManual", "Report: " + Sample }, new ArraySegment<string>(job, 1, 5));
            Assert.True(report.Printended);

            // The last page of one job does not limit the next report's.
            report.Load(Write("pages 5"));
            // For a five-page report the range becomes 1-5; the 3 from the earlier job is not
            // kept.
            Assert.Contains("Pages: 1-5", Printed(() => report.Print()));

            // Out-of-range settings, FromPage -3 and ToPage 0, give a range of 1-1, so both are
            // raised to page 1.
            report.PrinterSettings.FromPage = -3;
            report.PrinterSettings.ToPage = 0;
            report.Output = V8CrOutput.toPrinter;
            Assert.Contains("Pages: 1-1", Printed(() => report.Execute()));

            report.Load("");
            // With an empty report, Print throws, yet Printended is still true afterwards.
            Assert.ThrowsAny<Exception>(() => report.Print());
            Assert.True(report.Printended);
        }
    }
}
