// A plain stand-in for the Crystal Reports runtime, not the engine itself: the report document of
// the engine side, written from GaltaVex's own calls. It works through its ReportClientDocument,
// so both sides share one state.
using System;
using System.IO;
using System.Net;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        public ReportClientDocument ReportClientDocument { get; } = new ReportClientDocument();

        public void Load(string fileName)
        {
            ReportClientDocument.Open(fileName);
        }

        public void Close()
        {
            ReportClientDocument.Close();
        }

        public void Dispose()
        {
            Close();
        }

        public string RecordSelectionFormula
        {
            get { return ReportClientDocument.DataDefController.RecordFilterController.GetFormulaText(); }
            set { ReportClientDocument.DataDefController.RecordFilterController.SetFormulaText(value); }
        }

        public DataDefinition DataDefinition
        {
            get { return new DataDefinition(ReportClientDocument); }
        }

        public FormatEngine FormatEngine
        {
            get { return new FormatEngine(ReportClientDocument); }
        }

        /// <summary>
        /// Writes HTML pages of the rendering into a folder named after the report file inside
        /// HTMLBaseFolderName: one page named after HTMLFileName, or, with separated pages, one a
        /// report page with its number after the name.
        /// </summary>
        public void Export(ExportOptions options)
        {
            HTMLFormatOptions html = (HTMLFormatOptions)options.ExportFormatOptions;
            string folder = Path.Combine(html.HTMLBaseFolderName, Path.GetFileNameWithoutExtension(ReportClientDocument.FileName));
            string name = Path.GetFileNameWithoutExtension(html.HTMLFileName);
            int pages = html.HTMLEnableSeparatedPages ? ReportClientDocument.GetLastPageNumber(null) : 1;
            string text = WebUtility.HtmlEncode(ReportClientDocument.Render());
            Directory.CreateDirectory(folder);
            for (int n = 1; n <= pages; n++)
            {
                string page = name + (html.HTMLEnableSeparatedPages ? n.ToString() : "");
                File.WriteAllText(Path.Combine(folder, page + ".htm"), "<html>\n<head>\n<title>" + page + "</title>\n</head>\n<body>\n<pre>\n"
                    + text + "</pre>\n</body>\n</html>\n");
            }
        }
    }

    public class DataDefinition
    {
        private ReportClientDocument document;

        internal DataDefinition(ReportClientDocument document)
        {
            this.document = document;
        }

        public string GroupSelectionFormula
        {
            get { return document.DataDefController.GroupFilterController.GetFormulaText(); }
            set { document.DataDefController.GroupFilterController.SetFormulaText(value); }
        }
    }

    public class FormatEngine
    {
        private ReportClientDocument document;

        internal FormatEngine(ReportClientDocument document)
        {
            this.document = document;
        }

        public int GetLastPageNumber(ReportPageRequestContext context)
        {
            return document.GetLastPageNumber(null);
        }
    }
}
