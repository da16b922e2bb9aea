/*
 * Wraps Crystal Reports Report Application Server objects in COM-visible classes for print
 * settings, export settings, parameter fields, the main report with its subreports, and tables.
 * Each wrapper holds a reference to a RAS object or controller and forwards its property reads and
 * writes to it. The wrappers are built through internal constructors from the objects they wrap,
 * and their public parameterless constructors throw, with one exception in V8PrintOptions.
 * Parameter values go through V8ParameterField, which converts them to the parameter's type and
 * writes them back through the data definition controller under the owning report's name.
 * V8Subreports puts the main report at index 0 and each named subreport after it.
 */
#region Using...
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.ReportDefModel;
using V8PaperSource = CrystalDecisions.ReportAppServer.ReportDefModel.CrPaperSourceEnum;
using V8PaperOrientation = CrystalDecisions.ReportAppServer.ReportDefModel.CrPaperOrientationEnum;
using V8PaperSize = CrystalDecisions.ReportAppServer.ReportDefModel.CrPaperSizeEnum;
using V8PrinterDuplex = CrystalDecisions.ReportAppServer.ReportDefModel.CrPrinterDuplexEnum;
#endregion

namespace GaltaVex
{
    /// <summary>
    /// A PrintOptions V8 interface.
    /// </summary>
    /// 
    [ClassInterface(ClassInterfaceType.AutoDual),
    ComVisibleAttribute(true),
    Guid("5F2B6E4D-E3C4-3D07-BA54-A82D05301218")]
    public class V8PrintOptions
    {
        #region Construction...
        /// <summary>
        /// Keeps the controller used for paper settings and the V8PrinterSettings used for printer
        /// name and duplex. The two references answer different properties.
        /// </summary>
        internal V8PrintOptions(PrintOutputController ctrl, V8PrinterSettings opt)
        {
            printerSettings = opt;
            printOutputController = ctrl;
        }
        /// <summary>
        /// Leaves both references null, and every property below dereferences one of them. Only
        /// instances made through the internal constructor can use the properties.
        /// </summary>
        public V8PrintOptions() { }
        #endregion

        #region Auto Properties...

        /// <summary>
        /// Reads and writes the same PaperSource option as the PaperSource property below.
        /// </summary>
        public V8PaperSource CustomPaperSource
        {
            // Fetches the options from the controller on every read, so nothing is cached here.
            get { return printOutputController.GetPrintOptions().PaperSource; }
            set
            {
                // Read-modify-write: fetch the current options, change one field, and hand the
                // whole object back through ModifyPrintOptions. Changing the fetched object
                // without that call would not update the controller.
                PrintOptions temp = printOutputController.GetPrintOptions();
                temp.PaperSource = value;
                printOutputController.ModifyPrintOptions(temp);
            }
        }

        /// <summary>
        /// Follows the same fetch, change and ModifyPrintOptions cycle as the paper source setters.
        /// </summary>
        public V8PaperOrientation PaperOrientation
        {
            get { return printOutputController.GetPrintOptions().PaperOrientation; }
            set
            {
                PrintOptions temp = printOutputController.GetPrintOptions();
                temp.PaperOrientation = value;
                printOutputController.ModifyPrintOptions(temp);
            }
        }

        /// <summary>
        /// Takes its getter and setter from the PrintOptions held by the controller, in the same
        /// way as the other paper properties.
        /// </summary>
        public V8PaperSize PaperSize
        {
            get { return printOutputController.GetPrintOptions().PaperSize; }
            set
            {
                PrintOptions temp = printOutputController.GetPrintOptions();
                temp.PaperSize = value;
                printOutputController.ModifyPrintOptions(temp);
            }
        }

        /// <summary>
        /// Writes here and writes to CustomPaperSource both update the same controller option.
        /// </summary>
        public V8PaperSource PaperSource
        {
            get { return printOutputController.GetPrintOptions().PaperSource; }
            set
            {
                PrintOptions temp = printOutputController.GetPrintOptions();
                temp.PaperSource = value;
                printOutputController.ModifyPrintOptions(temp);
            }
        }

        /// <summary>
        /// Read-only. There is no setter.
        /// </summary>
        public V8PrinterDuplex PrinterDuplex
        {
            // Read from the print report options held in printerSettings, not from the controller's
            // print options used by the paper properties above.
            get { return printerSettings.CanDuplex; }
        }

        /// <summary>
        /// The name of the printer to print to.
        /// </summary> 
        public string PrinterName
        {
            // Delegates to the shared V8PrinterSettings, so a name set here is the one
            // V8PrinterSettings.PrinterName returns.
            get { return printerSettings.PrinterName; }
            set { printerSettings.PrinterName = value; }
        }
        #endregion

        /// <summary>
        /// The same instance may also be used on its own, so a change through either wrapper shows
        /// in both.
        /// </summary>
        internal V8PrinterSettings printerSettings;
        internal CrystalDecisions.ReportAppServer.Controllers.PrintOutputController printOutputController;
    }

    /// <summary>
    /// A PrinterSettings V8 interface.
    /// </summary>
    /// 
    [ClassInterface(ClassInterfaceType.AutoDual),
    ComVisibleAttribute(true),
    Guid("5E581B61-402F-3BFF-939A-0614227BDFB9")]
    public class V8PrinterSettings
    {
        #region Construction...
        /// <summary>
        /// Wraps the print report options object. Collate, copies, printer name and duplex go
        /// straight to it, while the page range is kept locally until getSettings runs.
        /// </summary>
        internal V8PrinterSettings(PrintReportOptions settings)
        {
            this.settings = settings;
        }

        /// <summary>
        /// Throws, so instances can come only from the internal constructor with options to wrap.
        /// </summary>
        public V8PrinterSettings()
        {
            throw new Exception("V8PrinterSettings should be not created directly!");
        }
        #endregion

        /// <summary>
        /// Replaces any page ranges already on the options with exactly one range built from
        /// FromPage and ToPage. For example, with FromPage 0 and ToPage 5, Max(1, 0) gives 1 and
        /// the range added is 1 to 5. With the defaults it is 1 to 32767. Only the lower bound is
        /// clamped.
        /// </summary>
        internal PrintReportOptions getSettings()
        {
            settings.RemoveAllPrinterPageRanges();
            // Max keeps the start page at 1 or higher when FromPage is zero or negative. ToPage is
            // passed unchanged.
            settings.AddPrinterPageRange(System.Math.Max(1, fromPage), toPage);
            return settings;
        }
        #region Auto Properties...
        /// <summary>
        /// Read-only pass-through of the printer duplex setting. V8PrintOptions.PrinterDuplex
        /// returns this value.
        /// </summary>
        public V8PrinterDuplex CanDuplex
        {
            get { return settings.PrinterDuplex; }
        }

        public bool Collate
        {
            get { return settings.Collated; }
            set { settings.Collated = value; }
        }

        public int Copies
        {
            get { return settings.NumberOfCopies; }
            set { settings.NumberOfCopies = value; }
        }

        /// <summary>
        /// Stored only in a field. It reaches the options when getSettings runs, not when it is
        /// set.
        /// </summary>
        public int FromPage
        {
            get { return fromPage; }
            set { fromPage = value; }
        }

        public string PrinterName
        {
            get { return settings.PrinterName; }
            set { settings.PrinterName = value; }
        }

        /// <summary>
        /// Also local until getSettings runs. The default of Int16.MaxValue (32767) stands for a
        /// range that reaches the last page of most reports.
        /// </summary>
        public int ToPage
        {
            get { return toPage; }
            set { toPage = value; }
        }
        #endregion

        /// <summary>
        /// Returns whatever the wrapped options object produces for ToString.
        /// </summary>
        public override string ToString()
        {
            return settings.ToString();
        }

        internal PrintReportOptions settings;
        /// <summary>
        /// Defaults 1 and 32767 give a full-report range when the caller sets no pages.
        /// </summary>
        private int fromPage = 1;
        private int toPage = Int16.MaxValue;
    }


    /// <summary>
    /// A ExportOptions V8 interface.
    /// </summary>
    /// 
    [ClassInterface(ClassInterfaceType.AutoDual),
    Guid("37EC6B4E-6E91-3213-AD30-BD033E81C7A1")]
    public class V8ExportOptions
    {
        #region Auto Properties...
        /// <summary>
        /// A plain property bag. Nothing in this class acts on these values.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public string AppName
        {
            get { return _appName; }
            set { _appName = value; }
        }

        public V8ExportDestination Destination
        {
            get { return _destination; }
            set { _destination = value; }
        }

        public V8ExportFormatType FileType
        {
            get { return _fileType; }
            set { _fileType = value; }
        }

        public bool HtmlSeparatePages
        {
            get { return _htmlSeparatePages; }
            set { _htmlSeparatePages = value; }
        }

        public bool HtmlPageNavigator
        {
            get { return _htmlPageNavigator; }
            set { _htmlPageNavigator = value; }
        }

        /// <summary>
        /// Starts lower-case, unlike the other properties, and the COM interface exposes it under
        /// that name.
        /// </summary>
        public string defaultExportPath
        {
            get { return _defaultExportPath; }
            set { _defaultExportPath = value; }
        }
        #endregion

        /// <summary>
        /// The string defaults are empty strings rather than null, so readers can use them without
        /// a null check.
        /// </summary>
        private string _fileName = "";
        private string _appName = "";
        private V8ExportDestination _destination;
        /// <summary>
        /// Export type defaults to NoFormat. Destination keeps the enum's default value.
        /// </summary>
        private V8ExportFormatType _fileType = V8ExportFormatType.NoFormat;
        /// <summary>
        /// HTML output defaults to separate pages with no page navigator.
        /// </summary>
        private bool _htmlSeparatePages = true;
        private bool _htmlPageNavigator = false;
        private string _defaultExportPath = "";
    }

    /// <summary>
    /// A ParameterField V8 interface.
    /// </summary>
    /// 
    [ClassInterface(ClassInterfaceType.AutoDual),
    Guid("A906157B-3103-3EB6-96A0-507B70D1ED7E")]
    public class V8ParameterField
    {
        #region Construction...
        /// <summary>
        /// Holds the RAS parameter field, the controller used to write values back, and the name of
        /// the report that owns the parameter. The report name and the field name together address
        /// the parameter when values are set.
        /// </summary>
        internal V8ParameterField(ParameterField parameterField, DataDefController dataDefCntr, String reportName)
        {
            crpeParameterField = parameterField;
            dataDefController = dataDefCntr;
            this.reportName = reportName;
        }

        /// <summary>
        /// Throws, so wrappers exist only for fields found in a report.
        /// </summary>
        public V8ParameterField()
        {
            throw new Exception("V8ParamField should be not created directly!");
        }
        #endregion

        #region Properties...
        /// <summary>
        /// Gets or sets the parameter field name.
        /// </summary>
        public virtual string Name
        {
            // The setter changes the name on the wrapped field object only. Later calls to
            // SetCurrentValue(s) use the new name.
            get { return crpeParameterField.Name; }
            set { crpeParameterField.Name = value; }
        }

        /// <summary>
        /// Acts only on multi-value parameters. It empties the field's own CurrentValues collection
        /// without calling the controller, and the next AddCurrentValue clones that now-empty
        /// collection. For single-value parameters it does nothing, because SetCurrentValue
        /// replaces the value anyway.
        /// </summary>
        public void ClearCurrentValues()
        {
            if (crpeParameterField.AllowMultiValue)
            {
                // Logged at DEBUG level with the parameter and report names.
                Utils.log("ClearCurrentValues(\"" + Name + "\"); ReportName = " + reportName, LOG_LEVEL.DEBUG);
                crpeParameterField.CurrentValues.RemoveAll();
            }
        }

        /// <summary>
        /// Converts the incoming value to the .NET type that matches ParamType and then writes it
        /// through the parameter field controller. Multi-value parameters get the value appended to
        /// the existing values, and single-value parameters get it as a replacement.
        /// </summary>
        public void AddCurrentValue(object parameterValue)
        {
            ParameterFieldDiscreteValue val;
            Values newParameterValues;
            // A null value becomes the type's zero value: false, 0, an empty string or
            // default(DateTime). This keeps the value setters below from receiving null.
            // Unsupported types have no case, so null stays null for them.
            if (parameterValue == null)
                switch (ParamType)
                {
                    case V8ParamFieldType.BooleanParameter: parameterValue = false; break;
                    case V8ParamFieldType.CurrencyParameter: parameterValue = 0; break;
                    case V8ParamFieldType.DateParameter: parameterValue = new DateTime(); break;
                    case V8ParamFieldType.DateTimeParameter: parameterValue = new DateTime(); break;
                    case V8ParamFieldType.NumberParameter: parameterValue = 0; break;
                    case V8ParamFieldType.StringParameter: parameterValue = ""; break;
                    case V8ParamFieldType.TimeParameter: parameterValue = new DateTime(); break;
                }
            else
                switch (ParamType)
                {
                    // Tries a numeric reading first, so 1 or "1" becomes true, 0 becomes false and
                    // 5 becomes true. If Convert.ToInt16 throws, for example on "True", the
                    // value's string is parsed as a Boolean instead. A string that fails both
                    // readings throws from the catch block.
                    case V8ParamFieldType.BooleanParameter:
                        try
                        {
                            parameterValue = Convert.ToBoolean(Convert.ToInt16(parameterValue));
                        }
                        catch
                        {
                            parameterValue = Convert.ToBoolean(parameterValue.ToString());
                        }
                        break;
                    // Currency and number values both become double. For example, the int 3
                    // becomes 3.0 and the string "2.5" becomes 2.5 under the current culture's
                    // parsing.
                    case V8ParamFieldType.CurrencyParameter: parameterValue = Convert.ToDouble(parameterValue); break;
                    // Date, date-time and time all convert to DateTime. A string that cannot be
                    // parsed throws FormatException.
                    case V8ParamFieldType.DateParameter: parameterValue = Convert.ToDateTime(parameterValue); break;
                    case V8ParamFieldType.DateTimeParameter: parameterValue = Convert.ToDateTime(parameterValue); break;
                    case V8ParamFieldType.NumberParameter: parameterValue = Convert.ToDouble(parameterValue); break;
                    // Any object is accepted for string parameters, and its ToString result is
                    // stored.
                    case V8ParamFieldType.StringParameter: parameterValue = parameterValue.ToString(); break;
                    case V8ParamFieldType.TimeParameter: parameterValue = Convert.ToDateTime(parameterValue); break;
                }

            // Ensures a collection exists before the multi-value branch clones it.
            if (crpeParameterField.CurrentValues == null) crpeParameterField.CurrentValues = new Values();
            // TRACE-level log of the converted value, written before it is sent.
            Utils.log("AddCurrentValue(\"" + Name + "\", " + Convert.ToString(parameterValue) + "); ReportName = " + reportName, LOG_LEVEL.TRACE);

            // Multi-value parameters get a new value set: clone the current values deeply, append
            // one discrete value, and hand the whole set to SetCurrentValues. Calling this three
            // times after a clear leaves three values.
            if (crpeParameterField.AllowMultiValue)
            {
                val = new ParameterFieldDiscreteValue();
                val.Value = parameterValue;
                newParameterValues = crpeParameterField.CurrentValues.Clone(true);
                newParameterValues.Add(val);
                dataDefController.ParameterFieldController.SetCurrentValues(reportName, crpeParameterField.Name, newParameterValues);
            }
            else
            {
                // Single-value parameters pass the converted object directly, and it replaces any
                // earlier value.
                dataDefController.ParameterFieldController.SetCurrentValue(reportName, crpeParameterField.Name, parameterValue);
            }
        }

        /// <summary>
        /// Returns whether the parameter can take multiple values
        /// </summary>
        public bool AllowMultipleValues
        {
            // Decides both whether ClearCurrentValues does anything and which branch
            // AddCurrentValue takes.
            get { return crpeParameterField.AllowMultiValue; }
        }

        /// <summary>
        /// Returns a parameter field's type in terms of the V8ParamFieldType enumeration
        /// </summary>
        public V8ParamFieldType ParamType
        {
            // Maps RAS field value types onto the smaller set of parameter kinds. Every signed and
            // unsigned integer type, single, double and generic number map to NumberParameter.
            // String, Unicode string and the two character-large-object types map to
            // StringParameter. Binary, image, OLE, GUID, memo, special, unknown and any unlisted
            // type map to UnsupportdedParameter, for which AddCurrentValue does no conversion.
            get
            {
                switch (crpeParameterField.Type)
                {
                    case CrFieldValueTypeEnum.crFieldValueTypeInt8sField:
                        return V8ParamFieldType.NumberParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeInt8uField:
                        return V8ParamFieldType.NumberParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeInt16sField:
                        return V8ParamFieldType.NumberParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeInt16uField:
                        return V8ParamFieldType.NumberParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeInt32sField:
                        return V8ParamFieldType.NumberParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeInt32uField:
                        return V8ParamFieldType.NumberParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeNumberField:
                        return V8ParamFieldType.NumberParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeCurrencyField:
                        return V8ParamFieldType.CurrencyParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeBooleanField:
                        return V8ParamFieldType.BooleanParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeDateField:
                        return V8ParamFieldType.DateParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeTimeField:
                        return V8ParamFieldType.TimeParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeStringField:
                        return V8ParamFieldType.StringParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeUstringField:
                        return V8ParamFieldType.StringParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeClobField:
                        return V8ParamFieldType.StringParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeNclobField:
                        return V8ParamFieldType.StringParameter;
                    // Date-time has its own kind, separate from date and time, although all three
                    // are converted to DateTime.
                    case CrFieldValueTypeEnum.crFieldValueTypeDateTimeField:
                        return V8ParamFieldType.DateTimeParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeSingleField:
                        return V8ParamFieldType.NumberParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeDoubleField:
                        return V8ParamFieldType.NumberParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeInt64sField:
                        return V8ParamFieldType.NumberParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeBlobField:
                        return V8ParamFieldType.UnsupportdedParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeBitmapField:
                        return V8ParamFieldType.UnsupportdedParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeOleField:
                        return V8ParamFieldType.UnsupportdedParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeBinaryField:
                        return V8ParamFieldType.UnsupportdedParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeGUIDField:
                        return V8ParamFieldType.UnsupportdedParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypePersistentMemoField:
                        return V8ParamFieldType.UnsupportdedParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeNotSupportedField:
                        return V8ParamFieldType.UnsupportdedParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeSpecialField:
                        return V8ParamFieldType.UnsupportdedParameter;
                    case CrFieldValueTypeEnum.crFieldValueTypeUnknownField:
                        return V8ParamFieldType.UnsupportdedParameter;
                    default:
                        return V8ParamFieldType.UnsupportdedParameter;
                }
            }
        }

        /// <summary>
        /// Write-only. Setting it clears the existing values and adds one, so a multi-value
        /// parameter ends up with exactly this single value.
        /// </summary>
        public object Currentvalue
        {
            set
            {
                ClearCurrentValues();
                AddCurrentValue(value);
            }
        }

        public string Prompt
        {
            // Returns the field's Description as the prompt text.
            get { return crpeParameterField.Description; }
        }
        #endregion

        private ParameterField crpeParameterField;
        private DataDefController dataDefController;
        private string reportName;
    }

    /// <summary>
    /// A ParamFields V8 interface.
    /// </summary>
    /// 
    [ClassInterface(ClassInterfaceType.AutoDual),
    Guid("93110CD5-36EB-3858-AF2F-5C159A902DF9")]
    public class V8ParamFields : ArrayList
    {
        #region Construction...
        /// <summary>
        /// Wraps each parameter field of the given collection with the same controller and report
        /// name. Fields whose names start with "Pm-" are left out, so indexes here do not line up
        /// with the source collection.
        /// </summary>
        internal V8ParamFields(Fields parameterFields, DataDefController dataDef, String reportName)
        {
            _parameterFields = parameterFields;
            foreach (ParameterField field in parameterFields)
            {
                // StartsWith with a string argument uses a culture-sensitive, case-sensitive
                // comparison.
                if (!field.Name.StartsWith("Pm-")) this.Add(new V8ParameterField(field, dataDef, reportName));
            }
        }

        public V8ParamFields()
        {
            throw new Exception("V8ParamFields should be not created directly!");
        }
        #endregion

        #region Methods...
        /// <summary>
        /// Casts the item at the index. An index out of range throws ArgumentOutOfRangeException.
        /// </summary>
        public V8ParameterField getParamByIndex(int index)
        {
            return (V8ParameterField)this[index];
        }

        /// <summary>
        /// Linear search that returns the first wrapper whose Name matches exactly, with a
        /// case-sensitive ordinal comparison. It returns null when nothing matches.
        /// </summary>
        public V8ParameterField getParamByName(string name)
        {
            foreach (V8ParameterField param in this)
            {
                if (param.Name == name) return param;
            }
            return null;
        }
        #endregion

        private CrystalDecisions.ReportAppServer.DataDefModel.Fields _parameterFields;
    }

    /// <summary>
    /// A Report V8 interface.
    /// </summary>
    /// 
    internal class V8ReportMain : V8Report
    {
        #region Construction...
        /// <summary>
        /// Builds the table wrapper immediately, so Tables is ready as soon as construction
        /// finishes.
        /// </summary>
        internal V8ReportMain(ISCDReportClientDocument report)
        {
            _report = report;
            reportLoaded();
        }

        public V8ReportMain()
        {
            throw new Exception("V8ReportMain should be not created directly!");
        }
        #endregion

        #region Methods...
        /// <summary>
        /// Rebuilds the table wrapper from the document's current database tables. Calling it again
        /// replaces the earlier wrapper.
        /// </summary>
        internal void reportLoaded()
        {
            _tables = new V8Tables(_report.Database.Tables);
        }

        #endregion

        #region Properties...

        /// <summary>
        /// Counts formula fields on each read, straight from the data definition.
        /// </summary>
        public int formulasCount
        {
            get
            {
                return _report.DataDefinition.FormulaFields.Count;
            }
        }

        public V8Tables Tables
        {
            get { return _tables; }
        }
        /// <summary>
        /// Returns or sets the record selection formula used by a report.
        /// The record selection formula is a Crystal formula used so that the report "looks" at the entire database table, but it only "pulls" (for preview or printing) the records
        ///   that meet the record selection formula's conditions.
        /// </summary>
        public string RecordSelectionFormula
        {
            // Both accessors go through the record filter controller, so the text is always the
            // document's current formula.
            get { return _report.DataDefController.RecordFilterController.GetFormulaText(); }
            set { _report.DataDefController.RecordFilterController.SetFormulaText(value); }
        }
        /// <summary>
        /// Returns or sets the group selection formula used by a report.
        /// The group selection formula is a Crystal formula used so that the report looks at the entire database table, but only records
        /// that meet the record selection formula conditions are used. Then, as records are grouped, the report only checks the first record in a
        /// group to see if it meets the group selection formula's conditions.
        /// If it does, the whole group is included in the report. Given that the group selection formula can only "look" at the first record
        /// in a group, it should include references to data values that are grouped on.
        /// </summary>
        public string GroupSelectionFormula
        {
            get { return _report.DataDefController.GroupFilterController.GetFormulaText(); }
            set { _report.DataDefController.GroupFilterController.SetFormulaText(value); }
        }

        public string Name
        {
            // Always an empty string. getParamByName below passes this value as the report name
            // for the main report's parameters.
            get { return ""; }
        }
        #endregion

        #region Others...
        /// <summary>
        /// Looks the field up by its name with the user's default locale. It returns null when
        /// nothing is found and otherwise a new wrapper on every call. Unlike V8ParamFields, this
        /// lookup does not skip "Pm-" names.
        /// </summary>
        public V8ParameterField getParamByName(String parameterName)
        {
            ParameterField parameterField = (ParameterField)_report.DataDefController.DataDefinition.ParameterFields.FindField(parameterName, CrFieldDisplayNameTypeEnum.crFieldDisplayNameName, CeLocale.ceLocaleUserDefault);
            if (parameterField == null) return null;
            return new V8ParameterField(parameterField, _report.DataDefController, Name);
        }
        /// <summary>
        /// Calls ResetData first with true and then with false on the document's data definition
        /// controller.
        /// </summary>
        internal void ResetData()
        {
            _report.DataDefController.ResetData(true);
            _report.DataDefController.ResetData(false);
        }

        #endregion

        private ISCDReportClientDocument _report;
        internal V8Tables _tables;
    }

    /// <summary>
    /// A SubReport V8 interface.
    /// </summary>
    /// 
    internal class V8SubReport : V8Report
    {
        #region Construction...
        /// <summary>
        /// Fetches the subreport document by name from the main report's subreport controller. The
        /// tables are built at once, like in V8ReportMain.
        /// </summary>
        internal V8SubReport(SubreportController cntr, string name)
        {
            _subreport = cntr.GetSubreport(name);
            reportLoaded();
        }

        public V8SubReport()
        {
            throw new Exception("V8SubReport should be not created directly!");
        }
        #endregion

        #region Methods...
        internal void reportLoaded()
        {
            // Tables come from the subreport's own data definition controller, not from the main
            // document's database.
            _tables = new V8Tables(_subreport.DataDefController.Database.Tables);
        }
        #endregion

        #region Properties...
        public int formulasCount
        {
            get
            {
                // Counts only the subreport's own formula fields.
                return _subreport.DataDefController.DataDefinition.FormulaFields.Count;
            }
        }

        public V8Tables Tables
        {
            get { return _tables; }
        }
        /// <summary>
        /// Returns or sets the record selection formula used by a report.
        /// The record selection formula is a Crystal formula used so that the report "looks" at the entire database table, but it only "pulls" (for preview or printing) the records
        ///   that meet the record selection formula's conditions.
        /// </summary>
        public string RecordSelectionFormula
        {
            // Filters apply to this subreport alone through its own controllers.
            get { return _subreport.DataDefController.RecordFilterController.GetFormulaText(); }
            set { _subreport.DataDefController.RecordFilterController.SetFormulaText(value); }
        }
        /// <summary>
        /// Returns or sets the group selection formula used by a report.
        /// The group selection formula is a Crystal formula used so that the report looks at the entire database table, but only records
        /// that meet the record selection formula conditions are used. Then, as records are grouped, the report only checks the first record in a
        /// group to see if it meets the group selection formula's conditions.
        /// If it does, the whole group is included in the report. Given that the group selection formula can only "look" at the first record
        /// in a group, it should include references to data values that are grouped on.
        /// </summary>
        public string GroupSelectionFormula
        {
            get { return _subreport.DataDefController.GroupFilterController.GetFormulaText(); }
            set { _subreport.DataDefController.GroupFilterController.SetFormulaText(value); }
        }

        public string Name
        {
            get
            {
                // The subreport's name from RAS. It is passed as reportName to parameter wrappers
                // so their writes reach this subreport's parameters.
                return _subreport.Name;
            }
        }
        #endregion

        #region Others...
        public V8ParameterField getParamByName(String parameterName)
        {
            // Performs the same name lookup as V8ReportMain.getParamByName, against the
            // subreport's parameter fields.
            ParameterField parameterField = (ParameterField)_subreport.DataDefController.DataDefinition.ParameterFields.FindField(parameterName, CrFieldDisplayNameTypeEnum.crFieldDisplayNameName, CeLocale.ceLocaleUserDefault);
            if (parameterField == null) return null;
            return new V8ParameterField(parameterField, _subreport.DataDefController, Name);
        }
        /// <summary>
        /// Uses the same true-then-false ResetData sequence as the main report, on the subreport's
        /// controller.
        /// </summary>
        internal void ResetData()
        {
            _subreport.DataDefController.ResetData(true);
            _subreport.DataDefController.ResetData(false);
        }
        #endregion

        internal SubreportClientDocument _subreport;
        internal V8Tables _tables;
    }

    /// <summary>
    /// A Subreports V8 interface implemented as an ArrayList that has the report as the first item (index 0) and subreports 1..x.
    /// </summary>
    /// 
    [ClassInterface(ClassInterfaceType.AutoDual),
    Guid("6F614AAF-CD4D-399A-AB18-5F8DB1A4BAAD")]
    public class V8Subreports : ArrayList
    {
        #region Construction...
        /// <summary>
        /// Index 0 is always the main report. Subreports follow in the order QuerySubreportNames
        /// returns them, so a report with two subreports yields a list with three items.
        /// </summary>
        internal V8Subreports(ISCDReportClientDocument report)
        {
            this.Add(new V8ReportMain(report));

            _report = report;
            foreach (String name in _report.SubreportController.QuerySubreportNames())
            {
                this.Add(new V8SubReport(_report.SubreportController, name));
            }
        }

        public V8Subreports()
        {
            throw new Exception("V8Subreports should be not created directly!");
        }
        #endregion

        #region Methods...
        /// <summary>
        /// Casts to V8Report, the shared base of the main and subreport wrappers. An index out of
        /// range throws ArgumentOutOfRangeException.
        /// </summary>
        public V8Report getSubReportByIndex(int index)
        {
            return (V8Report)this[index];
        }
        /// <summary>
        /// Walks the whole list but resets only V8SubReport items. The main report at index 0 fails
        /// the type test and is skipped.
        /// </summary>
        internal void ResetData()
        {
            for (int i = 0; i < this.Count; ++i)
            {
                V8Report report = getSubReportByIndex(i);
                if (report is V8SubReport)
                {
                    (report as V8SubReport).ResetData();
                }
            }
        }
        #endregion

        private ISCDReportClientDocument _report;
    }

    /// <summary>
    /// A Table V8 interface.
    /// </summary>
    /// 
    [ClassInterface(ClassInterfaceType.AutoDual),
    Guid("9B221D6B-9FA0-3583-8348-26DC4FDC59B6")]
    public class V8Table
    {
        #region Construction...
        /// <summary>
        /// Keeps the RAS table. Only its alias is exposed.
        /// </summary>
        internal V8Table(ISCRTable table)
        {
            _table = table;
        }

        public V8Table()
        {
            throw new Exception("V8Table should be not created directly!");
        }
        #endregion

        #region Auto Properties...
        public string AliasName
        {
            // Reads the alias from the wrapped table on every access, with no copy kept.
            get { return _table.Alias; }
        }
        #endregion

        private ISCRTable _table;
    }
}
