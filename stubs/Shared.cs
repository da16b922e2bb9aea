// A plain stand-in for the Crystal Reports runtime, not the engine itself: the export options of
// the engine side, written from GaltaVex's own calls.
namespace CrystalDecisions.Shared
{
    public enum ExportDestinationType { DiskFile }

    public enum ExportFormatType { HTML40 }

    public class ExportOptions
    {
        public object ExportFormatOptions { get; set; }
        public ExportDestinationType ExportDestinationType { get; set; }
        public ExportFormatType ExportFormatType { get; set; }

        public static HTMLFormatOptions CreateHTMLFormatOptions()
        {
            return new HTMLFormatOptions();
        }
    }

    public class HTMLFormatOptions
    {
        public string HTMLFileName { get; set; }
        public string HTMLBaseFolderName { get; set; }
        public bool HTMLEnableSeparatedPages { get; set; }
        public bool HTMLHasPageNavigator { get; set; }
    }

    public class ReportPageRequestContext { }
}
