/*
 * Holds the process-wide log writer and the export call used by the report wrapper. A line is
 * written only when a log file name is set and the level reaches the threshold. The file stream is
 * opened on the first write and then kept open, and write failures are ignored. Export writes HTML
 * through the engine's disk export and saves every other format from the byte array returned by
 * the print output controller.
 */
using System;
using System.IO;
using System.Drawing.Printing;
using Microsoft.Win32;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.ReportDefModel;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.CommonObjectModel;
using System.Runtime.InteropServices;
namespace GaltaVex
{
	[ComVisible(false)]
	public class Utils
	{
		internal static string logFileName = "";
		internal static LOG_LEVEL logFileLevel = LOG_LEVEL.FATAL;
		private static FileStream sLog = null;
		private static StreamWriter writer = null;
		private static object syncLockLog = new object();
		public static void log(string s, Exception e, LOG_LEVEL logLevel)
		{
            // The outer message and stack trace are logged, plus the inner exception's message and
            // stack trace when there is one.
            string logString = s + "\n" + e.Message + "\n" + e.StackTrace;
			if (e.InnerException != null)
					logString += "\n" + e.InnerException.Message + "\n"+
						e.InnerException.StackTrace;
			log(logString, logLevel);
		}
		public static void log(string s, LOG_LEVEL logLevel)
		{
			// An empty file name turns logging off. Once the stream is open it is reused, so
			// changing logFileName afterwards does not switch files.
			if (logFileName != "")
			if (logLevel >= logFileLevel)
				lock(syncLockLog)
				{
					try
					{
						if (sLog == null)
						{
							// Append mode keeps earlier entries, and FileShare.Read lets other
							// processes read the log while it is open.
							sLog = new FileStream(logFileName, FileMode.Append, FileAccess.Write, FileShare.Read);
							writer = new StreamWriter(sLog);
						}
						writer.Write(DateTime.Now.ToString() + " : ");
						writer.WriteLine(s);
						writer.Flush();
					}
					catch (Exception)
					{
					}
				}
		}

		internal  static void Export(ISCDReportClientDocument rcd, ReportDocument crpe, CrReportExportFormatEnum format, V8ExportOptions exportOptions, string fileName)
		{
			PrintOutputController printOutputController = rcd.PrintOutputController;

			//HTML exportFormat need special handling
			if (format.Equals(CrReportExportFormatEnum.crReportExportFormatHTML40))
			{
				FileInfo fileInfo = new FileInfo(fileName);
					
				CrystalDecisions.Shared.HTMLFormatOptions htmlFormatOptions = CrystalDecisions.Shared.ExportOptions.CreateHTMLFormatOptions();
                CrystalDecisions.Shared.ExportOptions htmlExportOptions = new CrystalDecisions.Shared.ExportOptions();
					
				htmlFormatOptions.HTMLFileName = fileName;
				htmlFormatOptions.HTMLEnableSeparatedPages = exportOptions.HtmlSeparatePages;
				htmlFormatOptions.HTMLHasPageNavigator = exportOptions.HtmlPageNavigator;
				// The base folder is the target file's directory, where the engine creates the
				// page folder that transformHtmlFiles later empties.
				htmlFormatOptions.HTMLBaseFolderName = fileInfo.DirectoryName;
				htmlExportOptions.ExportFormatOptions = htmlFormatOptions;
				htmlExportOptions.ExportDestinationType = CrystalDecisions.Shared.ExportDestinationType.DiskFile;
				htmlExportOptions.ExportFormatType = CrystalDecisions.Shared.ExportFormatType.HTML40;

				crpe.Export(htmlExportOptions);
			}
			else
			{
				ByteArray resultByteArray = printOutputController.Export(format, 0);
				resultByteArray.Save(fileName, true);
			}
		}
	}
}
