/*
 * Checks how a report loads and what it exposes: parameters, tables, subreports and selection
 * formulas. Most checks export the report to text with Exported and read the lines back. The
 * sample report has the parameters Region, FromDate and ShowLines, and a second FromDate in its
 * Lines subreport. It also has a Pm-Company parameter that the parameter lists leave out. Reports
 * built with Write cover single cases, such as converting values by parameter type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GaltaVex;
using Xunit;
using static CrystalNET.Tests.Reports;

namespace CrystalNET.Tests
{
    public class ReportTests
    {
        [Fact]
        public void OpensTheSampleAndReadsItsParametersBack()
        {
            GaltaVex.CrystalNET report = Open();

            Assert.Equal(Sample, report.ReportName);
            // FromDate appears twice; the fourth entry belongs to the Lines subreport.
            Assert.Equal(new[] { "Region", "FromDate", "ShowLines", "FromDate" }, Names(report.ParamFields));
        }

        [Fact]
        public void InitRelocatesTheTablesOfTheReportAndItsSubreportsAndLoadAppliesTheLocale()
        {
            GaltaVex.CrystalNET report = new GaltaVex.CrystalNET();
            report.Init("ORCL", "scott", "tiger");
            report.Locale = 1033;
            report.Load(Sample);
            // A second load of the same file must still carry the location from Init and the
            // locale.
            report.Load(Sample);

            string[] text = Exported(report);
            Assert.Contains("Locale: 1033", text);
            Assert.Contains("Table O: SCOTT.ORDERS, server ORCL, user scott", text);
            Assert.Contains("Table L: SCOTT.ORDER_LINES, server ORCL, user scott", text);
            // A report opened without Init keeps the bare table name, with an empty server and
            // user.
            Assert.Contains("Table O: ORDERS, server , user ", Exported(Open()));
        }

        [Fact]
        public void AFailedLoadThrowsTheEnginesMessageAndTheNextLoadOpensTheReport()
        {
            GaltaVex.CrystalNET report = Open();
            string missing = Path.Combine(Path.GetTempPath(), "no-such-report.rpt");

            Exception e = Assert.Throws<Exception>(() => report.Load(missing));
            // The thrown message comes from the engine and names the missing file.
            Assert.Contains("no-such-report.rpt", e.Message);
            // The same object loads normally after the failed load.
            report.Load(Sample);
            Assert.Equal(4, report.ParamFields.Count);
            report.Load("");
            // Loading an empty name leaves ReportName as an empty string.
            Assert.Equal("", report.ReportName);
        }

        [Fact]
        public void ParameterListsLeaveOutPmParametersThatTheReportItselfStillFinds()
        {
            GaltaVex.CrystalNET report = Open();
            V8ParameterField region = report.ParamFields.getParamByName("Region");

            // AllParameters and ParamFields list the same names, and neither includes Pm-Company.
            Assert.Equal(Names(report.ParamFields), Names(report.AllParameters));
            Assert.Equal("ShowLines", report.ParamFields.getParamByIndex(2).Name);
            Assert.Null(report.ParamFields.getParamByName("Pm-Company"));
            // The report itself still finds Pm-Company by name.
            Assert.Equal("Pm-Company", report.Report.getParamByName("Pm-Company").Name);
            // Report.getParamByName takes the plain name. The wrapper's ParamByName takes the
            // {?Name} form and returns null for a plain name.
            Assert.Null(report.Report.getParamByName("{?Region}"));
            Assert.Equal("Region", report.ParamByName("{?Region}", "").Name);
            Assert.Null(report.ParamByName("Region", ""));
            Assert.True(region.AllowMultipleValues);
            Assert.False(report.ParamFields.getParamByIndex(1).AllowMultipleValues);
            Assert.Equal("Sales regions", region.Prompt);
        }

        [Fact]
        public void SetParameterGivesTheValueToEveryParameterOfThatName()
        {
            GaltaVex.CrystalNET report = Open();
            // The value reaches both FromDate parameters, the main report's and the subreport's,
            // so it is exported twice.
            report.setParameter("FromDate", "2026-01-31", false);
            report.setParameter("Region", "EMEA", false);

            string[] text = Exported(report);
            // A date string exports in month/day/year form with a zero time.
            Assert.Equal(2, Array.FindAll(text, l => l == "Parameter FromDate: 01/31/2026 00:00:00").Length);
            Assert.Contains("Parameter Region: EMEA", text);

            // The subreport's parameter of the same name is set on its own.
            report.ParamFields.getParamByIndex(3).Currentvalue = "2026-02-01";
            text = Exported(report);
            int subreport = Array.IndexOf(text, "Subreport Lines");
            Assert.InRange(Array.IndexOf(text, "Parameter FromDate: 01/31/2026 00:00:00"), 0, subreport);
            Assert.InRange(Array.IndexOf(text, "Parameter FromDate: 02/01/2026 00:00:00"), subreport, text.Length);
        }

        [Fact]
        public void AddCurrentValueConvertsTheValueByParamType()
        {
            // Each line of the file declares one parameter by name and type, ending with single.
            GaltaVex.CrystalNET report = Open(Write(
                "parameter B1 Boolean single", "parameter B2 Boolean single", "parameter B3 Boolean single",
                "parameter N Int32s single", "parameter C Currency single", "parameter D Date single",
                "parameter T Time single", "parameter S String single", "parameter ZB Boolean single",
                "parameter ZN Number single", "parameter ZS String single", "parameter ZD DateTime single",
                "parameter F Number single"));
            // Values are converted by parameter type. For Boolean, 1 and "0" give True and False.
            // Strings parse to numbers, currency, dates and times. A number given to a String
            // parameter becomes its text.
            report.setParameter("B1", 1, false);
            report.setParameter("B2", "0", false);
            report.setParameter("B3", "True", false);
            report.setParameter("N", "42", false);
            report.setParameter("C", "2.5", false);
            report.setParameter("D", "2026-01-31", false);
            report.setParameter("T", "2026-01-31 13:45", false);
            report.setParameter("S", 7, false);
            // A null value gives each type's default: False, 0, an empty string and the minimum
            // DateTime.
            foreach (string name in new[] { "ZB", "ZN", "ZS", "ZD" })
                report.setParameter(name, null, false);
            report.setParameter("F", 2.75, false);

            Assert.Equal(new[] {
                "Parameter B1: True", "Parameter B2: False", "Parameter B3: True", "Parameter N: 42",
                "Parameter C: 2.5", "Parameter D: 01/31/2026 00:00:00", "Parameter T: 01/31/2026 13:45:00",
                "Parameter S: 7", "Parameter ZB: False", "Parameter ZN: 0", "Parameter ZS: ",
                "Parameter ZD: 01/01/0001 00:00:00", "Parameter F: 2.75" }, Array.FindAll(Exported(report), l => l.StartsWith("Parameter ")));
            // A parameter declared as Currency reports its type as CurrencyParameter.
            Assert.Equal(V8ParamFieldType.CurrencyParameter, report.ParamFields.getParamByName("C").ParamType);
            // A string that is not a Boolean value makes the conversion throw FormatException.
            Assert.Throws<FormatException>(() => report.setParameter("B1", "maybe", false));
        }

        [Fact]
        public void MultiValueParametersCollectValuesSingleOnesAreReplacedAndClearEmptiesThem()
        {
            GaltaVex.CrystalNET report = Open();
            V8ParameterField region = report.ParamFields.getParamByName("Region");
            // Region allows multiple values, so added values pile up and export joined by a comma
            // and a space.
            region.AddCurrentValue("EMEA");
            region.AddCurrentValue("APAC");
            report.setParameter("ShowLines", 1, false);
            // ShowLines holds a single value, so the second call replaces the first.
            report.setParameter("ShowLines", 0, false);

            string[] text = Exported(report);
            Assert.Contains("Parameter Region: EMEA, APAC", text);
            Assert.Contains("Parameter ShowLines: False", text);

            // Setting Currentvalue replaces all collected values with this one.
            region.Currentvalue = "AMER";
            Assert.Contains("Parameter Region: AMER", Exported(report));

            // After clearing, Region exports with no value.
            report.ClearParameters();
            Assert.Contains("Parameter Region: ", Exported(report));
            // ClearParameters leaves a new Region object in the list, so a reference taken earlier
            // is no longer the list's entry.
            Assert.NotSame(region, report.ParamFields.getParamByName("Region"));
        }

        [Fact]
        public void TheReportHoldsItsTablesAndSubreports()
        {
            GaltaVex.CrystalNET report = Open();
            // Index 0 of Subreports is the main report itself, with an empty name; index 1 is
            // Lines.
            V8Report main = report.Subreports.getSubReportByIndex(0);
            V8Report lines = report.Subreports.getSubReportByIndex(1);

            Assert.Equal(2, report.Subreports.Count);
            Assert.Equal("", report.Report.Name);
            Assert.Equal("", main.Name);
            Assert.Equal("Lines", lines.Name);
            // report.Tables holds only the main report's tables; the subreport keeps its own list.
            Assert.Equal(new[] { "O", "C" }, Aliases(report.Tables));
            Assert.Equal(new[] { "L" }, Aliases(lines.Tables));
            Assert.Equal(2, main.formulasCount);
            Assert.Equal(1, lines.formulasCount);
        }

        static List<string> Aliases(V8Tables tables)
        {
            // Collects each table's AliasName in enumeration order.
            List<string> aliases = new List<string>();
            foreach (V8Table table in tables)
                aliases.Add(table.AliasName);
            return aliases;
        }

        [Fact]
        public void SelectionFormulasReadBackOnBothSidesAndExport()
        {
            GaltaVex.CrystalNET report = Open();
            V8Report lines = report.Subreports.getSubReportByIndex(1);
            report.RecordSelectionFormula = "{O.REGION} = 'EMEA'";
            // Group selection is set on Report and read back on the wrapper, while record
            // selection goes the other way, so both views share the same formulas.
            report.Report.GroupSelectionFormula = "Sum({O.AMOUNT}) > 0";
            lines.RecordSelectionFormula = "{L.QUANTITY} > 1";
            lines.GroupSelectionFormula = "Count({L.ID}) > 2";

            Assert.Equal("{O.REGION} = 'EMEA'", report.Report.RecordSelectionFormula);
            Assert.Equal("Sum({O.AMOUNT}) > 0", report.GroupSelectionFormula);
            Assert.Equal("{L.QUANTITY} > 1", lines.RecordSelectionFormula);
            string[] text = Exported(report);
            // The export carries both the main report's formulas and the subreport's.
            Assert.Contains("Record selection: {O.REGION} = 'EMEA'", text);
            Assert.Contains("Group selection: Sum({O.AMOUNT}) > 0", text);
            Assert.Contains("Record selection: {L.QUANTITY} > 1", text);
            Assert.Contains("Group selection: Count({L.ID}) > 2", text);
        }
    }
}
