// A plain stand-in for the Crystal Reports runtime, not the engine itself: the controllers of a
// report document, written from GaltaVex's own calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.CommonObjectModel;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.ReportDefModel;

namespace CrystalDecisions.ReportAppServer.Controllers
{
    public class FilterController
    {
        private string text = "";

        public string GetFormulaText()
        {
            return text;
        }

        public void SetFormulaText(string text)
        {
            this.text = text;
        }
    }

    /// <summary>
    /// Sets the parameters of the main report when reportName is "", and of the subreport of that
    /// name otherwise, whichever report's controller it is.
    /// </summary>
    public class ParameterFieldController
    {
        private ReportClientDocument document;

        internal ParameterFieldController(ReportClientDocument document)
        {
            this.document = document;
        }

        public void SetCurrentValue(string reportName, string name, object value)
        {
            Values values = new Values();
            values.Add(new ParameterFieldDiscreteValue { Value = value });
            SetCurrentValues(reportName, name, values);
        }

        public void SetCurrentValues(string reportName, string name, Values values)
        {
            DataDefController report = reportName == "" ? document.DataDefController : document.SubreportController.GetSubreport(reportName).DataDefController;
            ParameterField field = (ParameterField)report.DataDefinition.ParameterFields.FindField(name, CrFieldDisplayNameTypeEnum.crFieldDisplayNameName, CeLocale.ceLocaleUserDefault);
            if (field == null)
                throw new ArgumentException("The report \"" + reportName + "\" has no parameter " + name);
            field.CurrentValues = values;
        }
    }

    /// <summary>
    /// Holds one report's data: the main report's or a subreport's.
    /// </summary>
    public class DataDefController
    {
        internal DataDefController(ReportClientDocument document)
        {
            ParameterFieldController = new ParameterFieldController(document);
        }

        public DataDefinition DataDefinition { get; } = new DataDefinition();
        public Database Database { get; } = new Database();
        public ParameterFieldController ParameterFieldController { get; }
        public FilterController RecordFilterController { get; } = new FilterController();
        public FilterController GroupFilterController { get; } = new FilterController();

        // The stand-in reads no records, so it holds no saved data to reset.
        public void ResetData(bool discardSavedData)
        {
        }

        internal void Render(StringBuilder text)
        {
            foreach (ISCRTable table in Database.Tables)
            {
                object server;
                table.ConnectionInfo.Attributes.TryGetValue("QE_ServerDescription", out server);
                text.AppendLine("Table " + table.Alias + ": " + table.QualifiedName + ", server " + server + ", user " + table.ConnectionInfo.UserName);
            }
            foreach (ParameterField field in DataDefinition.ParameterFields)
            {
                List<string> values = new List<string>();
                foreach (ParameterFieldDiscreteValue value in field.CurrentValues)
                    values.Add(Convert.ToString(value.Value, CultureInfo.InvariantCulture));
                text.AppendLine("Parameter " + field.Name + ": " + string.Join(", ", values));
            }
            text.AppendLine("Record selection: " + RecordFilterController.GetFormulaText());
            text.AppendLine("Group selection: " + GroupFilterController.GetFormulaText());
        }
    }

    public class DatabaseController
    {
        private Database database;

        internal DatabaseController(Database database)
        {
            this.database = database;
        }

        public void SetTableLocation(ISCRTable table, ISCRTable newTable)
        {
            database.SetTableLocation(table, newTable);
        }
    }

    public class SubreportController
    {
        internal List<SubreportClientDocument> subreports = new List<SubreportClientDocument>();

        public string[] QuerySubreportNames()
        {
            return subreports.ConvertAll(s => s.Name).ToArray();
        }

        public SubreportClientDocument GetSubreport(string name)
        {
            return subreports.Find(s => s.Name == name) ?? throw new ArgumentException("The report has no subreport " + name);
        }

        public Database GetSubreportDatabase(string name)
        {
            return GetSubreport(name).DataDefController.Database;
        }

        public void SetTableLocation(string name, ISCRTable table, ISCRTable newTable)
        {
            GetSubreportDatabase(name).SetTableLocation(table, newTable);
        }
    }

    public class PrintReportOptions
    {
        internal List<string> pageRanges = new List<string>();

        public string PrinterName { get; set; } = "";
        public int NumberOfCopies { get; set; } = 1;
        public bool Collated { get; set; }
        public CrPrinterDuplexEnum PrinterDuplex { get; }
        public string JobTitle { get; set; } = "";

        public void RemoveAllPrinterPageRanges()
        {
            pageRanges.Clear();
        }

        public void AddPrinterPageRange(int startPageNumber, int endPageNumber)
        {
            pageRanges.Add(startPageNumber + "-" + endPageNumber);
        }
    }

    public class PrintReportOptionsClass : PrintReportOptions { }

    public class PrintOutputController
    {
        private ReportClientDocument document;
        private PrintOptions printOptions = new PrintOptions();

        internal PrintOutputController(ReportClientDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// Unlike the real engine, which writes the report in the chosen format, every defined
        /// format here gives the same UTF-8 plain text: the format name on the first line, then the
        /// rendering. The reserved argument is ignored.
        /// </summary>
        public ByteArray Export(CrReportExportFormatEnum format, int reserved)
        {
            if (!Enum.IsDefined(typeof(CrReportExportFormatEnum), format))
                throw new ArgumentException("No such export format: " + (int)format);
            return new ByteArray(Encoding.UTF8.GetBytes("Export format: " + format + Environment.NewLine + document.Render()));
        }

        public PrintOptions GetPrintOptions()
        {
            return printOptions.Copy();
        }

        public void ModifyPrintOptions(PrintOptions options)
        {
            printOptions = options.Copy();
        }

        // The stand-in printer: the job goes to standard output.
        public void PrintReport(PrintReportOptions options)
        {
            Console.WriteLine("Print job: " + options.JobTitle);
            Console.WriteLine("Printer: " + options.PrinterName);
            Console.WriteLine("Pages: " + string.Join(", ", options.pageRanges));
            Console.WriteLine("Copies: " + options.NumberOfCopies + ", collated: " + options.Collated);
            Console.WriteLine("Paper: " + printOptions.PaperSize + ", " + printOptions.PaperOrientation + ", " + printOptions.PaperSource);
            Console.Write(document.Render());
        }
    }
}
