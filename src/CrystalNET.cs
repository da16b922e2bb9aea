/*
 * Wraps a Crystal Reports engine document and its report client document for COM callers. Load
 * opens a report file and, when Init has supplied a server, points every table of the report and
 * its subreports at that Oracle server. It then gathers the parameters of the main report and its
 * subreports into lists that callers fill before Print, Preview or Export. Load must succeed
 * before those calls, since they work through the client document taken from the loaded report.
 * Loads are counted in static state shared by all instances, and a garbage collection runs after
 * more than ten loads unless the command line selects otherwise. HTML exports are moved and
 * rewritten after the engine writes them.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Runtime.InteropServices;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.ReportDefModel;
using CrystalDecisions.ReportAppServer.Controllers;

namespace GaltaVex
{
	/// <summary>
	/// The fixed Guid and AutoDual class interface give COM clients a stable identity and a dual
	/// interface built from the public members, so changing the Guid or the member order changes
	/// what those clients bind to.
	/// </summary>
	[Guid("02373E95-5F6C-307E-AE98-EC92F2B13F2D"), ClassInterface(ClassInterfaceType.AutoDual),ComVisible(true)]
	public class CrystalNET
    {
		/// <summary>
		/// Taken from crpe after each successful Load and set to null when a report is closed, so
		/// Print, Export, Preview, ParamByName and setLocation need a loaded report.
		/// </summary>
		ISCDReportClientDocument rcd;
		/// <summary>
		/// Engine document; Load disposes it and makes a fresh one each time it closes a previously
		/// loaded report.
		/// </summary>
		ReportDocument crpe;
		/// <summary>
		/// Connection values set by Init; setLocation rewrites table locations only when serverName
		/// is not null, so without Init reports keep their stored locations.
		/// </summary>
		string serverName;
		string databaseName;
		string userID;
		string password;
        /// <summary>
        /// Made in the constructor and handed to each V8PrintOptions built by Load and to the
        /// preview dialog; Print changes its ToPage only for the length of one job.
        /// </summary>
        V8PrinterSettings printerSettings;
		V8PrintOptions printOptions;
		/// <summary>
		/// ParamFields and AllParameters are built from the same fields on every Load; setParameter
		/// writes through AllParameters, while ClearParameters clears ParamFields.
		/// </summary>
		public V8ParamFields ParamFields;
		public V8ParamFields AllParameters;
		public V8CrOutput Output;
		public V8Subreports Subreports;
		/// <summary>
		/// Every entry is prefixed with the instance number so lines from several reports in one
		/// log can be told apart.
		/// </summary>
		private static void log(long instanceID,string s,LOG_LEVEL logLevel)
		{
			Utils.log("report Instance "+instanceID +": "+s,logLevel);
		}
		public static void log(long instanceID,string s,Exception e,LOG_LEVEL logLevel)
		{
			Utils.log("repoprt Instance "+instanceID +": "+s,e,logLevel);
		}
        public V8ExportOptions ExportOptions = new V8ExportOptions();
		private long instanceID;
		private string _reportName = "";
		/// <summary>
		/// False only while Print is running; the finally block in Print sets it back even when
		/// printing throws.
		/// </summary>
		internal bool _printended = true;
		private bool allowPrint = true;
		private bool allowExport = true;
		private string previewDesc = "Report Preview";
		/// <summary>
		/// gcUnknown until the first CallGCCollect inspects the command line, after which the
		/// chosen mode holds for the whole process.
		/// </summary>
		private enum GCNeedToRun{gcUnknown, gcRun, gcNoRun,gcRunMainThread}

		/// <summary>
		/// Successful loads since the last collection, shared by all instances and reset by
		/// CallGCCollect.
		/// </summary>
		private static int realReportLoadCount = 0;
		private static long lastInstance = 0;
		/// <summary>
		/// Cleared while ThreadProc collects, so a second call arriving meanwhile returns without
		/// collecting.
		/// </summary>
		private static bool GCFinished=true;
		private static GCNeedToRun _GCNeedToRun = GCNeedToRun.gcUnknown;
		private static bool _GCSuspended = false;
		private V8Report _report;
		private static object syncLockLoad = new object();
		private int _locale;
		public CrystalNET()
		{
			// Instances are numbered 1, 2, 3 in creation order from the static counter; the number
			// only labels log lines.
			instanceID = ++lastInstance;
			log(instanceID,"CrystalNET()",LOG_LEVEL.TRACE);
			crpe = new ReportDocument();
            printerSettings = new V8PrinterSettings(new PrintReportOptionsClass());
		}
		/// <summary>
		/// The finalizer closes and disposes the engine document that the instance still holds.
		/// </summary>
		~CrystalNET()
		{
			log(instanceID,"~CrystalNET()",LOG_LEVEL.TRACE);
			crpe.Close();
			crpe.Dispose();
			crpe = null;
		}
		/// <summary>
		/// The one service name serves as both server and database name.
		/// </summary>
		public void Init(string service,string user,string password)
		{
			serverName = service;
			databaseName = service;
			userID = user;
			this.password = password;
		}

		public V8PrintOptions PrintOptions
		{

			get
			{
				return printOptions;
			}
		}
		public V8PrinterSettings PrinterSettings
		{
			get
			{
				return printerSettings;
			}
			set
			{
				printerSettings = value;
			}
		}
		public string ReportName
		{
			get
			{
				return _reportName;
			}
			set
			{
				// Load runs first and closes the previous report, so a failed load leaves no name.
				this.Load(value);
				_reportName = value;
			}
		}
		/// <summary>
		/// GCFinished skips a collection while another one is still running. Low latency mode is
		/// set before collecting, and the previous mode is restored afterwards.
		/// </summary>
		static void ThreadProc() 
		{
			try
			{
				if (GCFinished)
				{
					GCFinished = false;
					System.Runtime.GCLatencyMode latencyMode = System.Runtime.GCSettings.LatencyMode;
					System.Runtime.GCSettings.LatencyMode = System.Runtime.GCLatencyMode.LowLatency;
					System.GC.Collect();
					// Waiting for finalizers lets pending finalizers, such as those of released
					// report wrappers, finish before the latency mode is restored.
					System.GC.WaitForPendingFinalizers();
					System.Runtime.GCSettings.LatencyMode = latencyMode;
				}
				else
					return;
			}
			catch (Exception e)
			{
				// A failure is only logged; the lines below still set GCFinished back, so later
				// collections are not blocked.
				log(0,"exception when running GC thread",e,LOG_LEVEL.DEBUG);
			}
			log(0,"GC has been finished",LOG_LEVEL.TRACE);
			GCFinished = true;
		}



		/// <summary>
		/// Matches the IIS worker process by a case-insensitive search of the command line for
		/// "\w3wp".
		/// </summary>
		bool isIISProcess()
		{
			return System.Environment.CommandLine.ToLower().Contains(@"\w3wp"); 
		}
		/// <summary>
		/// The backing field is static, so suspending through any instance suspends collection for
		/// all of them.
		/// </summary>
		public  bool GCSuspended
		{
			get
			{
				return _GCSuspended;
			}
			set
			{
				_GCSuspended = value;
			}
		}
		/// <summary>
		/// Decides the mode once: a command line containing "CrystalGCNoRun" in any case, or an IIS
		/// process, gives no collection; "CrystalGCThread" gives a background thread; anything else
		/// collects on the calling thread. Load calls this while closing the previous report,
		/// before counting the new load, so loads 1 to 11 raise the count to 11 and the twelfth
		/// Load triggers the collection and restarts the count.
		/// </summary>
		private void CallGCCollect()
		{

			if (GCSuspended)
			{
				// Resetting here makes loads done while suspended count for nothing once
				// collection resumes.
				realReportLoadCount = 0;
				log(instanceID,"CallGCCollect but GCSuspended",LOG_LEVEL.TRACE);
				return;
			}
			if (_GCNeedToRun == GCNeedToRun.gcUnknown)
			{
				if (System.Environment.CommandLine.ToLower().Contains ("CrystalGCNoRun".ToLower()) 
					|| isIISProcess())
				{
					_GCNeedToRun = GCNeedToRun.gcNoRun;
					log(instanceID,"GC mode set to NO_RUN",LOG_LEVEL.TRACE);
				}
				else if (System.Environment.CommandLine.ToLower().Contains("CrystalGCThread".ToLower()) 
					|| isIISProcess())
				{
					_GCNeedToRun = GCNeedToRun.gcRun;
					log(instanceID,"GC mode set to RUN",LOG_LEVEL.TRACE);
				}
				else
				{
					_GCNeedToRun = GCNeedToRun.gcRunMainThread;
					log(instanceID,"GC mode set to RUN_IN_MAIN_THREAD", LOG_LEVEL.TRACE);
				}
			}
			if (_GCNeedToRun == GCNeedToRun.gcRun)
			{
				if (realReportLoadCount > 10)
				{
					log(instanceID,"create GC thread",LOG_LEVEL.TRACE);
					realReportLoadCount = 0;
					// The collection runs on a below-normal-priority thread that Load does not
					// wait for; Thread.Sleep(0) only yields the current time slice.
					Thread GC_thread = new Thread(new ThreadStart(ThreadProc));
					GC_thread.Name = "Garbage Collector";
					GC_thread.Priority = ThreadPriority.BelowNormal;
					log(instanceID,"start GC thread",LOG_LEVEL.TRACE);
					GC_thread.Start();

					Thread.Sleep(0);	
				}
			}
			else if (_GCNeedToRun == GCNeedToRun.gcRunMainThread)
			{
				if (realReportLoadCount > 10)
				{
					log(instanceID,"start GC in main thread",LOG_LEVEL.TRACE);
					// In this mode the caller blocks for the full collection plus a 200 ms pause
					// before Load goes on.
					ThreadProc();
					Thread.Sleep(200);
					log(instanceID,"GC in main thread finished",LOG_LEVEL.TRACE);
					realReportLoadCount = 0;
				}
			}
			else
			{
				// In no-run mode the count is kept at zero.
				realReportLoadCount = 0;
			}
		}

		/// <summary>
		/// Runs under a lock shared by all instances, so loads and closes never overlap across
		/// reports. The locale is applied before the engine loads, table locations are set once the
		/// client document is known, and subreports are listed before their parameters are appended
		/// to both lists.
		/// </summary>
		public void Load(string fileName)
		{

			lock(syncLockLoad)
			{
				// The previous report is closed only when a name was recorded, and its name is
				// dropped, so that a failed load does not close it again. A fresh ReportDocument
				// replaces the disposed one so the next Load has an engine to work with.
				if (_reportName != null && _reportName !="")
				{
					log(instanceID,"close report",LOG_LEVEL.TRACE);
					try
					{
						rcd.Close();
						crpe.Close();
						crpe.Dispose();
						rcd = null;
						crpe = null;
						CallGCCollect();
						crpe = new ReportDocument();
						_reportName = "";
					}
					catch (Exception e)
					{
						log(instanceID,"Error when closing a report "+ fileName,e,LOG_LEVEL.FATAL);
						string s = e.Message;
						if (e.InnerException != null)
							s +="\r\n"+e.InnerException.Message;
						// Callers get a plain Exception whose message joins the outer and inner
						// messages; the original type and stack trace reach only the log.
						throw new Exception(s);
					}
				}
                try
                {
                    // A null or empty name loads nothing, and that name is still recorded below,
                    // so setting ReportName to "" just closes the current report.
                    if (fileName != null && fileName != "")
                    {
                        log(instanceID, "open report " + fileName, LOG_LEVEL.TRACE);

                        crpe.ReportClientDocument.LocaleID = (CrystalDecisions.ReportAppServer.DataDefModel.CeLocale)this._locale;

                        //Load the report
                        crpe.Load(fileName);
                        log(instanceID, "open report. crpe.Load finished " + fileName, LOG_LEVEL.TRACE);
                        // Only loads that got this far count toward the next collection.
                        realReportLoadCount++;
                        rcd = crpe.ReportClientDocument;
                        printOptions = new V8PrintOptions(rcd.PrintOutputController,printerSettings);
                        _report = new V8ReportMain(rcd);
                        setLocation();
                        CrystalDecisions.ReportAppServer.DataDefModel.Fields p = rcd.DataDefController.DataDefinition.ParameterFields;

                        Subreports = new V8Subreports(rcd);
                        // Two separate lists are built so that both can be extended below without
                        // sharing entries.
                        ParamFields = new V8ParamFields(p, rcd.DataDefController, "");
                        AllParameters = new V8ParamFields(p, rcd.DataDefController, "");
                        // A new Guid, an underscore and the bare file name give each loaded report
                        // its own job title.
                        printerSettings.settings.JobTitle = Guid.NewGuid() + "_" + Path.GetFileName(fileName);
                        foreach (V8Report r in Subreports)
                        {
                            // Subreports with an empty name are skipped; the others tag their
                            // parameters with the subreport name.
                            if (r.Name != "")
                            {
                                CrystalDecisions.ReportAppServer.Controllers.DataDefController ddc = ((V8SubReport)r)._subreport.DataDefController;
                                p = ddc.DataDefinition.ParameterFields;
                                // Subreport fields are wrapped with the main report's data
                                // definition controller.
                                ParamFields.AddRange(new V8ParamFields(p, rcd.DataDefController, r.Name));
                                AllParameters.AddRange(new V8ParamFields(p, rcd.DataDefController, r.Name));
                            }
                        }

                    }
                }				
                catch (Exception e)
                {
                    log(instanceID, "Error when load a report " + fileName, e, LOG_LEVEL.FATAL);
                    string s = e.Message;
                    if (e.InnerException != null)
                        s += "\r\n" + e.InnerException.Message;
                    throw new Exception(s);
                }
			
				// Reached only when no exception was thrown, so a failed load leaves the name
				// empty.
				_reportName = fileName;
			}

		}
		public bool Printended
		{
			get
			{
				return _printended;
			}
		}
		/// <summary>
		/// Returns true on success; any failure is logged and rethrown, and the finally block
		/// restores the state either way.
		/// </summary>
		public bool Print()
		{
			log(instanceID,"start priting",LOG_LEVEL.TRACE);
			_printended = false;
			int toPage = printerSettings.ToPage;
			try
			{
				try
				{
					RequestContext rc = null;
					CrystalDecisions.Shared.ReportPageRequestContext rpc = null;
					try
					{
						rc = new RequestContextClass();
						// ToPage is clamped between 1 and the last page for this job, and the
						// caller's value is put back afterwards. For example, with a 12-page
						// report, 0 becomes 1 and 50 becomes 12.
						printerSettings.ToPage = Math.Min(Math.Max(1, printerSettings.ToPage), rcd.ReportSource.GetLastPageNumber(rc));
					}
					catch(Exception)
					{
						// When the report source cannot give a page count, the format engine's
						// last page number is used as the cap instead.
						rpc = new CrystalDecisions.Shared.ReportPageRequestContext();
						printerSettings.ToPage = Math.Min(printerSettings.ToPage, crpe.FormatEngine.GetLastPageNumber(rpc));

					}
					// getSettings is read after ToPage has been capped, so the job prints the
					// adjusted range.
					rcd.PrintOutputController.PrintReport(printerSettings.getSettings());
				}
				catch (Exception e)
				{
					log(instanceID,"Error when printing a report",e,LOG_LEVEL.FATAL);
					// A bare throw keeps the original exception and stack, unlike Load and Export,
					// which wrap the message.
					throw ;
				}
			}
			finally
			{
				_printended = true;
				// The caller's ToPage is put back so one print does not change the settings for
				// the next.
				printerSettings.ToPage = toPage;
			}

			return true;
		}
		/// <summary>
		/// Nothing changes when the requested file exists or when no .htm file of the same name is
		/// present.
		/// </summary>
		private void ValidateHtmlExportFile(string fileName, FileInfo fileInfo)
		{
			// if .html was requested but only a .htm file was written, rename it
			if (!File.Exists(fileName) && ".html".Equals(fileInfo.Extension.ToLower()))				
			{
				string newFileName = Path.ChangeExtension(fileName, ".htm"); 
				if (File.Exists(newFileName))
				{
					File.Move(newFileName, fileName);
				}
			}			
		}
		static string ENCODING = "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">";
		/// <summary>
		/// The first five lines are buffered as the head. On reading the sixth line the meta tag is
		/// inserted and the buffer is written before it, and every later line is copied through.
		/// For example, a first line "&lt;html&gt;&lt;head&gt;" gives "&lt;head&gt;" at index 6, so
		/// the tag is inserted at index 12, just after it. A file of five lines or fewer has its
		/// head written unchanged.
		/// </summary>
		private void setHTMLEncoding(string intendedFileName)
		{
			// sets the file's character encoding to UTF-8
			// read the head of the document
			bool metaSet = false;
			string head = "";
			int lineCount = 0;
			StreamReader htmlStreamReader = new StreamReader(intendedFileName);
			// The rewritten copy goes to a .tmp file beside the original, which is replaced only
			// after both streams are closed.
			StreamWriter htmlStreamWriter = new StreamWriter(intendedFileName + ".tmp");
			while (!htmlStreamReader.EndOfStream)
			{				
				string line = htmlStreamReader.ReadLine();
				if (lineCount < 5)
				{
					head=head + line + "\n";
				}
				else
				{
					if (!metaSet)
					{
						int headTagIndex= head.ToLower().IndexOf("<head>");
						if (headTagIndex > 0)
						{
							head = head.Insert(headTagIndex + 6, ENCODING);
						}
						else
						{
							// With no usable "<head>", a head element holding the tag is added
							// right after "<html>"; with neither tag, the head is written
							// unchanged.
							int htmlTagIndex= head.ToLower().IndexOf("<html>");
							if (htmlTagIndex >= 0)
							{
								head = head.Insert(htmlTagIndex + 6, "<head>" + ENCODING + "</head>");
							}
						}
						line = head + line;
						metaSet = true;
					}
					htmlStreamWriter.WriteLine(line);
				}
				lineCount = lineCount + 1;
			}
			if (!metaSet)
			{
				htmlStreamWriter.Write(head);
			}
			htmlStreamReader.Close();
			htmlStreamWriter.Close();
			File.Delete(intendedFileName);
			File.Move(intendedFileName + ".tmp", intendedFileName);
		}
		/// <summary>
		/// The HTML export writes its pages into a folder named after the report file inside the
		/// target directory. Pages whose names start with the export name are moved up into the
		/// target directory and renamed to the requested extension. For example, exporting
		/// "out.html" turns "out1.htm" into "out1.html". Images are then moved into the target's
		/// "images" folder, which is made when missing. Pages and images of an earlier export with
		/// the same names are replaced. The page folder is removed, and any failure there is ignored.
		/// </summary>
		private void transformHtmlFiles(string fileName, FileInfo fileInfo)
		{
			// The engine's page folder is named after the loaded report file without its
			// extension, so ReportName must still hold the report that was exported.
			string pagesFolderName = Path.ChangeExtension(new FileInfo(this.ReportName).Name, null);			
			string exportedExtension = fileInfo.Extension.ToLower();
			string htmlFilePath = fileInfo.DirectoryName + "\\" + pagesFolderName +  "\\";
			string exportedFileName =  Path.ChangeExtension(fileInfo.Name, null);
			string pages_folder = fileInfo.DirectoryName + "\\" + pagesFolderName;
			DirectoryInfo htmlDir = new DirectoryInfo(htmlFilePath);
			// The "*.htm*" pattern picks up both .htm and .html pages whose names start with the
			// export name.
			FileInfo[] htmlFiles = htmlDir.GetFiles(exportedFileName + "*.htm*");
			foreach (FileInfo f in htmlFiles)
			{
				string exportedFile;
				if (!exportedExtension.Equals(f.Extension.ToLower()))
				{
					exportedFile = Path.ChangeExtension(f.FullName, exportedExtension);
					File.Move(f.FullName, exportedFile);
				}
				else
				{
					exportedFile = f.FullName;
				}
				// move the exported file into
				// the target directory
				
				FileInfo exportedFileInfo = new FileInfo(exportedFile);
				String file = fileInfo.DirectoryName + "\\" + exportedFileInfo.Name;
				// The old target is deleted first because File.Move throws when the destination
				// already exists.
				File.Delete(file);
				File.Move(exportedFile, file); 

				//set utf-8 encoding
				setHTMLEncoding(file);
			}

			// move images to correct destination folder
			try
			{
				htmlDir = new DirectoryInfo(pages_folder + "\\images\\");
				htmlFiles = htmlDir.GetFiles("*.*");
				Directory.CreateDirectory(fileInfo.DirectoryName + "\\images");
				foreach (FileInfo f in htmlFiles)
				{			
					string image = fileInfo.DirectoryName + "\\images\\" + f.Name;
					File.Delete(image);
					File.Move(f.FullName, image);
				} 
				Directory.Delete(pages_folder + "\\images", true);
			}
			catch (Exception ) {}
			try
			{
				Directory.Delete(pages_folder, true);
			}
			catch (Exception ) {}
		
		}

		/// <summary>
		/// The V8 format value is cast to the engine's enum, so the two enums must share numeric
		/// values. Only the HTML format is post-processed after the engine writes the file.
		/// </summary>
		public void Export(V8ExportFormatType exportFormat, string fileName)
		{
			log(instanceID,"start export to " + fileName,LOG_LEVEL.TRACE);
			CrReportExportFormatEnum format = (CrReportExportFormatEnum) exportFormat;			
			try
            {
                Utils.Export(rcd, crpe, format, ExportOptions, fileName);			
			}
			catch (Exception e)
			{
				string s = e.Message;
				log(instanceID,"Error when export a report " + fileName,e,LOG_LEVEL.FATAL);
				if (e.InnerException != null)
					s +="\r\n"+e.InnerException.Message;
				// As in Load, the caller sees only the joined outer and inner messages.
				throw new Exception(s);
			}
			log(instanceID,"exnd export",LOG_LEVEL.TRACE);
			if (format.Equals(CrReportExportFormatEnum.crReportExportFormatHTML40))
			{
				FileInfo fileInfo = new FileInfo(fileName);
				transformHtmlFiles(fileName, fileInfo);				
			}

		}
		private void CheckParameters()
		{
			foreach(object v in Subreports)
			{
				V8Report sr = (V8Report)v;
			}
		}
		/// <summary>
		/// Returns whether Print was pressed in the dialog; Execute uses that to decide whether to
		/// print afterwards.
		/// </summary>
		public bool Preview(bool AllowPrint, bool AllowExport)
		{
			log(instanceID,"start preview",LOG_LEVEL.TRACE);
			bool Result = false;
			CheckParameters();
			try
			{
				// Asks for the last page number before the dialog opens; any failure here is
				// ignored and the dialog still opens.
				rcd.ReportSource.GetLastPageNumber(new RequestContextClass());
			}
			catch {}
			PreviewDialog pd = new  PreviewDialog(rcd, crpe, AllowPrint, AllowExport, ExportOptions.defaultExportPath);
			pd.Text = previewDesc;
			pd.printerSettings = printerSettings;
			pd.ShowDialog ();
			// The result is read before Dispose releases the dialog.
			Result = pd.printPressed;
			pd.Dispose();
			return Result;
		}

		/// <summary>
		/// Adds the value to every entry in AllParameters with that name, so a main-report
		/// parameter and a subreport parameter of the same name both receive it; an unknown name
		/// changes nothing.
		/// </summary>
		public void setParameter(string parameterName, object parameterValue, bool useDefaultValue)
		{
			foreach (V8ParameterField pf in this.AllParameters)
			{
				if (pf.Name == parameterName)
					pf.AddCurrentValue(parameterValue);
			}
		}
        /// <summary>
        /// Searches only the main report's parameter fields by formula name and returns null when
        /// none matches; ReportName only labels the returned wrapper.
        /// </summary>
        public V8ParameterField ParamByName(string ParamFieldName, string ReportName)
		{
            CrystalDecisions.ReportAppServer.Controllers.DataDefController ddef = rcd.DataDefController;

			CrystalDecisions.ReportAppServer.DataDefModel.ParameterField f = (CrystalDecisions.ReportAppServer.DataDefModel.ParameterField)ddef.DataDefinition.ParameterFields.FindField(ParamFieldName,CrFieldDisplayNameTypeEnum.crFieldDisplayNameFormula, (CeLocale)_locale);
            if (f == null)
				return null;
			else
				return new V8ParameterField(f,rcd.DataDefController,ReportName);
		}
		/// <summary>
		/// Setting ReportName to "" and back closes and reloads the report, which rebuilds both
		/// parameter lists before the current values of ParamFields are cleared.
		/// </summary>
		public void ClearParameters()
		{
			string reportName = ReportName;
			ReportName = "";
			ReportName = reportName;
			foreach (V8ParameterField p in ParamFields)
			{
				p.ClearCurrentValues();
			}
		}
		public bool AllowPrint
		{
			get
			{
				return this.allowPrint;
			}
			set
			{
				this.allowPrint = value;
			}
		}
		public bool AllowExport
		{
			get
			{
				return this.allowExport;
			}
			set
			{
				this.allowExport = value;
			}
		}

		/// <summary>
		/// Output selects preview, export or print; every path returns true, and failures reach the
		/// caller as exceptions.
		/// </summary>
		public bool Execute()
		{
			if (Output == V8CrOutput.toPreview)
			{
				// Print pressed in the preview prints the report.
				if (Preview(this.AllowPrint, this.AllowExport))
					this.Print();
			}
			else
				if (Output == V8CrOutput.toExport)
				this.Export(ExportOptions.FileType,ExportOptions.FileName);
			else 
				if (Output == V8CrOutput.toPrinter)
			{
				this.Print();
				return true;
			}
			return true;
		}
		public void setPreviewDesc(string desc)
		{
			previewDesc = desc;
		}
        /// <summary>
        /// Read and written on crpe, which Load replaces when it closes a report, so a value set on
        /// one loaded report does not carry over to the next.
        /// </summary>
        public string RecordSelectionFormula
        {
            get
            {
                return crpe.RecordSelectionFormula;
            }
            set
            {
                this.crpe.RecordSelectionFormula = value;
            }
        }
		public string GroupSelectionFormula
		{
			get
			{
				return crpe.DataDefinition.GroupSelectionFormula;
			}
			set
			{
				crpe.DataDefinition.GroupSelectionFormula = value;
			}
		}
		public V8Report Report 
		{
			get
			{
				return _report;
			}
		}
		/// <summary>
		/// Before the first Load, _report is null and this getter throws.
		/// </summary>
		public V8Tables Tables
		{
			get
			{
				return _report.Tables;
			}
		}
		
		/// <summary>
		/// Clones the table and gives the copy a CRQE connection to an Oracle server with the given
		/// user and password. The qualified name is the upper-cased user, a dot and the table name,
		/// so user "abc" and table "EMP" give "ABC.EMP".
		/// </summary>
		private CrystalDecisions.ReportAppServer.DataDefModel.ISCRTable 
			GetNewTable(CrystalDecisions.ReportAppServer.DataDefModel.ISCRTable crTable, 
						string serverName, string databaseName, string userID, string password)
		{
			CrystalDecisions.ReportAppServer.DataDefModel.ISCRTable newTable;

            CrystalDecisions.ReportAppServer.DataDefModel.PropertyBag propertyBag = new CrystalDecisions.ReportAppServer.DataDefModel.PropertyBag();
            CrystalDecisions.ReportAppServer.DataDefModel.PropertyBag logonProps = new CrystalDecisions.ReportAppServer.DataDefModel.PropertyBag();
            CrystalDecisions.ReportAppServer.DataDefModel.ConnectionInfo newConnection = new CrystalDecisions.ReportAppServer.DataDefModel.ConnectionInfo();

			newConnection.UserName = userID;
			newConnection.Password = password;
            newConnection.Kind = CrConnectionInfoKindEnum.crConnectionInfoKindCRQE;
			newTable = crTable.Clone(true);
			propertyBag.set_StringValue("QE_ServerDescription", serverName);
			propertyBag.set_StringValue("QE_SQLDB", "true");
			propertyBag.set_StringValue("QE_DatabaseType", "Oracle Server");  
			propertyBag.set_StringValue("SSO Enabled", "false");
			propertyBag.set_StringValue("Database DLL", "crdb_oracle.dll"); 
			logonProps.set_StringValue("Trusted Connection", "false");
			logonProps.set_StringValue("Server", serverName);
			propertyBag.Add("QE_LogonProperties", logonProps);
			newConnection.Attributes = propertyBag;
			newTable.ConnectionInfo = newConnection;
			newTable.QualifiedName = userID.ToUpper() + "." + crTable.Name; 

			return newTable;

		}
		/// <summary>
		/// The log settings are static in Utils, so they apply to every instance.
		/// </summary>
		public void setLogFileName(string fileName)
		{
			Utils.logFileName = fileName;
		}
		public void setLogLevel (LOG_LEVEL level)
		{
			Utils.logFileLevel = level;
		}
        /// <summary>
        /// The stored value is applied to the current document at once and again by Load before
        /// each report is loaded.
        /// </summary>
        public int Locale
		{
			get
			{
				return _locale;
			}
			set
			{
				_locale = value;
				if (crpe != null)
					crpe.ReportClientDocument.LocaleID = (CeLocale) _locale;
			}
		}

		/// <summary>
		/// Called by Load after rcd is set. It replaces the location of each table in the main
		/// report and in every subreport with the copy built by GetNewTable, and does nothing until
		/// Init has set a server.
		/// </summary>
		private void setLocation()
		{
			log(instanceID, "start setLocation", LOG_LEVEL.TRACE);
			if (serverName != null)
			{
				CrystalDecisions.ReportAppServer.DataDefModel.ISCRTable newTable;
				CrystalDecisions.ReportAppServer.Controllers.DatabaseController dbController = rcd.DatabaseController;

				CrystalDecisions.ReportAppServer.Controllers.SubreportController subreportController = rcd.SubreportController;


				foreach (CrystalDecisions.ReportAppServer.DataDefModel.ISCRTable crTable in rcd.Database.Tables)
				{
					newTable = GetNewTable(crTable, serverName, userID, userID, password);
					dbController.SetTableLocation(crTable, newTable);
				}


				foreach (string subreportName in subreportController.QuerySubreportNames())
				{
					foreach (CrystalDecisions.ReportAppServer.DataDefModel.ISCRTable crTable in subreportController.GetSubreportDatabase(subreportName).Tables)
					{
						newTable = GetNewTable(crTable, serverName, databaseName, userID, password);

						subreportController.SetTableLocation(subreportName, crTable, newTable);
					}
				}
				log(instanceID, "end setLocation", LOG_LEVEL.TRACE);
			}
		}

	}
}
