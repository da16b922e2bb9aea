/*
 * Drives one report run from the command line: the arguments after the report name set the login,
 * output and parameters on a CrystalNET object, and then Execute runs it. The exit code is 0 on
 * success, 1 on any exception and 2 when no arguments are given.
 */
using System;
using System.IO;
using GaltaVex;

namespace Example
{
	/// <summary>
	/// Plays a COM client's part: opens a report through CrystalNET, gives it the parameter values
	/// and previews, prints or exports it.
	/// </summary>
	class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.WriteLine("Example REPORT [--login SERVICE USER PASSWORD] [--print | --export FORMAT FILE] [NAME=VALUE ...]");
				return 2;
			}
			try
			{
				CrystalNET report = new CrystalNET();
				int i = 1;
				if (args.Length > 4 && args[1] == "--login")
				{
					report.Init(args[2], args[3], args[4]);
					i = 5;
				}
				report.ReportName = args[0];
				report.setPreviewDesc(Path.GetFileName(args[0]));
				report.ExportOptions.defaultExportPath = Directory.GetCurrentDirectory();
				report.Output = V8CrOutput.toPreview;
				for (; i < args.Length; i++)
				{
					if (args[i] == "--print")
						report.Output = V8CrOutput.toPrinter;
					else if (args[i] == "--export")
					{
						report.Output = V8CrOutput.toExport;
						// Each --export consumes the next two arguments: first a
						// V8ExportFormatType name, then the output file name.
						report.ExportOptions.FileType = (V8ExportFormatType)Enum.Parse(typeof(V8ExportFormatType), args[++i]);
						report.ExportOptions.FileName = args[++i];
					}
					else
					{
						// The argument is split at the first '=', so A=b=c gives A the value b=c;
						// an argument without '=' makes Substring throw, and the run exits with 1.
						int equals = args[i].IndexOf('=');
						report.setParameter(args[i].Substring(0, equals), args[i].Substring(equals + 1), false);
					}
				}
				report.Execute();
				report.ReportName = "";
				return 0;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return 1;
			}
		}
	}
}
