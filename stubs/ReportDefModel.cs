// A plain stand-in for the Crystal Reports runtime, not the engine itself: export formats, paper
// options and request contexts, written from GaltaVex's own calls.
namespace CrystalDecisions.ReportAppServer.ReportDefModel
{
    public enum CrReportExportFormatEnum
    {
        crReportExportFormatCrystalReports = 0,
        crReportExportFormatRTF = 1,
        crReportExportFormatMSWord = 2,
        crReportExportFormatMSExcel = 3,
        crReportExportFormatHTML40 = 4,
        crReportExportFormatPDF = 5,
        crReportExportFormatRecordToMSExcel = 6,
        crReportExportFormatEditableRTF = 7,
        crReportExportFormatXML = 8,
        crReportExportFormatText = 9
    }

    public enum CrPaperSizeEnum { crPaperSizeDefault, crPaperSizeA4, crPaperSizeLetter, crPaperSizeLegal }

    public enum CrPaperOrientationEnum { crPaperOrientationDefault, crPaperOrientationPortrait, crPaperOrientationLandscape }

    public enum CrPaperSourceEnum { crPaperSourceAuto, crPaperSourceUpper, crPaperSourceLower, crPaperSourceManual }

    public enum CrPrinterDuplexEnum { crPrinterDuplexDefault, crPrinterDuplexSimplex, crPrinterDuplexHorizontal, crPrinterDuplexVertical }

    public class PrintOptions
    {
        public CrPaperSizeEnum PaperSize { get; set; }
        public CrPaperOrientationEnum PaperOrientation { get; set; }
        public CrPaperSourceEnum PaperSource { get; set; }

        internal PrintOptions Copy()
        {
            return (PrintOptions)MemberwiseClone();
        }
    }

    public class RequestContext { }

    public class RequestContextClass : RequestContext { }
}
