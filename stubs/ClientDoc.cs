// A plain stand-in for the Crystal Reports runtime, not the engine itself: the report document,
// written from GaltaVex's own calls. It reads the plain-text report files that README.md describes
// and renders the report as plain text for export, print and the viewer.
using System;
using System.IO;
using System.Text;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.ReportDefModel;

namespace CrystalDecisions.ReportAppServer.ClientDoc
{
    public interface ISCDReportClientDocument
    {
        DataDefController DataDefController { get; }
        DatabaseController DatabaseController { get; }
        SubreportController SubreportController { get; }
        PrintOutputController PrintOutputController { get; }
        Database Database { get; }
        DataDefinition DataDefinition { get; }
        ReportClientDocument ReportSource { get; }
        void Close();
    }

    public class SubreportClientDocument
    {
        internal SubreportClientDocument(string name, DataDefController dataDefController)
        {
            Name = name;
            DataDefController = dataDefController;
        }

        public string Name { get; }
        public DataDefController DataDefController { get; }
    }

    public class ReportClientDocument : ISCDReportClientDocument
    {
        private int pages;

        internal ReportClientDocument()
        {
            Close();
        }

        internal string FileName { get; private set; }
        public CeLocale LocaleID { get; set; }
        public DataDefController DataDefController { get; private set; }
        public SubreportController SubreportController { get; private set; }
        public PrintOutputController PrintOutputController { get; private set; }

        public DatabaseController DatabaseController
        {
            get { return new DatabaseController(Database); }
        }

        public Database Database
        {
            get { return DataDefController.Database; }
        }

        public DataDefinition DataDefinition
        {
            get { return DataDefController.DataDefinition; }
        }

        // The document is its own report source: it counts the pages and renders for the viewer.
        public ReportClientDocument ReportSource
        {
            get { return this; }
        }

        /// <summary>
        /// Unlike the real engine, which formats the report to count its pages, this returns the
        /// number from the file's pages line and ignores the context. It gives 1 for an opened file
        /// without a pages line and 0 when nothing is open.
        /// </summary>
        public int GetLastPageNumber(RequestContext context)
        {
            return pages;
        }

        // Closing drops the report's contents and keeps the locale; closing again does no harm.
        public void Close()
        {
            FileName = "";
            pages = 0;
            DataDefController = new DataDefController(this);
            SubreportController = new SubreportController();
            PrintOutputController = new PrintOutputController(this);
        }

        internal void Open(string fileName)
        {
            Close();
            string[] lines = File.ReadAllLines(fileName);
            DataDefController report = DataDefController;
            pages = 1;
            for (int n = 0; n < lines.Length; n++)
            {
                string[] words = lines[n].Split(new char[] { ' ' }, 5, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;
                if (words[0] == "pages" && words.Length == 2)
                    pages = int.Parse(words[1]);
                else if (words[0] == "table" && words.Length == 3)
                    report.Database.Tables.Add(new Table { Name = words[1], Alias = words[2], QualifiedName = words[1] });
                else if (words[0] == "parameter" && words.Length >= 4)
                    report.DataDefinition.ParameterFields.Add(new ParameterField
                    {
                        Name = words[1],
                        Type = (CrFieldValueTypeEnum)Enum.Parse(typeof(CrFieldValueTypeEnum), "crFieldValueType" + words[2] + "Field", true),
                        AllowMultiValue = words[3] == "multi",
                        Description = words.Length > 4 ? words[4] : ""
                    });
                else if (words[0] == "formula" && words.Length == 2)
                    report.DataDefinition.FormulaFields.Add(new Field { Name = words[1] });
                else if (words[0] == "subreport" && words.Length == 2)
                {
                    report = new DataDefController(this);
                    SubreportController.subreports.Add(new SubreportClientDocument(words[1], report));
                }
                else
                    throw new FormatException(fileName + ", line " + (n + 1) + ": " + lines[n]);
            }
            FileName = fileName;
        }

        // The one rendering of the report, for export, print and the viewer alike.
        internal string Render()
        {
            StringBuilder text = new StringBuilder();
            text.AppendLine("Report: " + FileName);
            text.AppendLine("Locale: " + (int)LocaleID);
            text.AppendLine("Pages: " + pages);
            DataDefController.Render(text);
            foreach (SubreportClientDocument subreport in SubreportController.subreports)
            {
                text.AppendLine("Subreport " + subreport.Name);
                subreport.DataDefController.Render(text);
            }
            return text.ToString();
        }
    }
}
