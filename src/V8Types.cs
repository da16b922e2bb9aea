#region Using...
using System;
using System.Collections;
using System.Runtime.InteropServices;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.ReportDefModel;
#endregion

namespace GaltaVex
{
    /// <summary>
    /// A Report V8 interface, held by the main report and by each subreport.
    /// </summary>
    /// 
    [InterfaceType(ComInterfaceType.InterfaceIsDual),
    ComVisibleAttribute(true),
    Guid("944424D1-CC70-4275-BD17-33ABF77B02D5")]
    public interface V8Report
    {
        int formulasCount { get; }
        V8Tables Tables { get; }
        string RecordSelectionFormula { get; set; }
        string GroupSelectionFormula { get; set; }
        string Name { get; }
        V8ParameterField getParamByName(String parameterName);
    }

    /// <summary>
    /// A Tables V8 interface.
    /// </summary>
    /// 
    [ClassInterface(ClassInterfaceType.AutoDual),
    Guid("FACA00D2-604F-4145-BCF0-BAADEB07BB55")]
    public class V8Tables : ArrayList
    {
        #region Construction...
        internal V8Tables(Tables tables)
        {
            foreach (ISCRTable table in tables)
            {
                this.Add(new V8Table(table));
            }
        }

        /// <summary>
        /// Throws so that the list is only ever filled by the internal constructor.
        /// </summary>
        public V8Tables()
        {
            throw new Exception("V8Tables should be not created directly!");
        }
        #endregion
    }

    /// <summary>
    /// Where Execute sends the report.
    /// </summary>
    public enum V8CrOutput { toPreview, toExport, toPrinter }

    /// <summary>
    /// The export formats carry the engine's CrReportExportFormatEnum values, so Export casts them.
    /// NoFormat is none of them.
    /// </summary>
    public enum V8ExportFormatType
    {
        NoFormat = -1,
        CrystalReports = CrReportExportFormatEnum.crReportExportFormatCrystalReports,
        PDF = CrReportExportFormatEnum.crReportExportFormatPDF,
        MSExcel = CrReportExportFormatEnum.crReportExportFormatMSExcel,
        RecordToMSExcel = CrReportExportFormatEnum.crReportExportFormatRecordToMSExcel,
        MSWord = CrReportExportFormatEnum.crReportExportFormatMSWord,
        EditableRTF = CrReportExportFormatEnum.crReportExportFormatEditableRTF,
        RTF = CrReportExportFormatEnum.crReportExportFormatRTF,
        XML = CrReportExportFormatEnum.crReportExportFormatXML,
        HTML40 = CrReportExportFormatEnum.crReportExportFormatHTML40,
        Text = CrReportExportFormatEnum.crReportExportFormatText
    }

    /// <summary>
    /// Export writes disk files only.
    /// </summary>
    public enum V8ExportDestination { DiskFile }

    public enum V8ParamFieldType
    {
        BooleanParameter, CurrencyParameter, DateParameter, DateTimeParameter, NumberParameter,
        StringParameter, TimeParameter, UnsupportdedParameter
    }

    /// <summary>
    /// In rising order: a line is logged when its level is at or above the set level.
    /// </summary>
    public enum LOG_LEVEL { TRACE, DEBUG, FATAL }
}
