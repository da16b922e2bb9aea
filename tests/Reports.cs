using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GaltaVex;
using Xunit;

// The library keeps its log, its load count and its collection mode in static fields.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrystalNET.Tests
{
    static class Reports
    {
        public static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.rpt");

        public static GaltaVex.CrystalNET Open(string fileName)
        {
            GaltaVex.CrystalNET report = new GaltaVex.CrystalNET();
            report.ReportName = fileName;
            return report;
        }

        public static GaltaVex.CrystalNET Open()
        {
            return Open(Sample);
        }

        // A report in the stand-in's format, in a new temporary file.
        public static string Write(params string[] lines)
        {
            string fileName = Path.GetTempFileName();
            File.WriteAllLines(fileName, lines);
            return fileName;
        }

        // The lines of the report as it exports to text.
        public static string[] Exported(GaltaVex.CrystalNET report)
        {
            string fileName = Path.GetTempFileName();
            report.Export(V8ExportFormatType.Text, fileName);
            return File.ReadAllLines(fileName);
        }

        // What the stand-in printer wrote while print ran.
        public static string[] Printed(Action print)
        {
            TextWriter stdout = Console.Out;
            StringWriter job = new StringWriter();
            Console.SetOut(job);
            try
            {
                print();
            }
            finally
            {
                Console.SetOut(stdout);
            }
            return job.ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
        }

        public static List<string> Names(IEnumerable parameters)
        {
            List<string> names = new List<string>();
            foreach (V8ParameterField parameter in parameters)
                names.Add(parameter.Name);
            return names;
        }
    }
}
