/*
 * Stand-in for the report program that Posviewer's PrintForm starts as
 * ReportViewer.exe "<template>" "<report.xml>". It shows no report: it appends what it was given
 * (the template path and whether that file exists, the report file path and the report's XML text)
 * to ReportViewer.log beside this program and to its standard output.
 */
using System;
using System.IO;
using System.Text;

namespace ReportViewer
{
    static class Program
    {
        static int Main(string[] args)
        {
            StringBuilder text = new StringBuilder();
            text.AppendFormat("[{0:yyyy-MM-dd HH:mm:ss}] ReportViewer", DateTime.Now).AppendLine();
            string template = args.Length > 0 ? args[0] : string.Empty;
            string report = args.Length > 1 ? args[1] : string.Empty;
            text.AppendFormat("template: {0} ({1})", template, File.Exists(template) ? "found" : "not found").AppendLine();
            text.AppendFormat("report: {0}", report).AppendLine();
            text.AppendLine(File.Exists(report) ? File.ReadAllText(report) : "(report file not found)");
            Console.Write(text);
            // Posviewer starts it by a path written with backslashes; under Mono they are read as
            // separators only once replaced.
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar));
            File.AppendAllText(Path.Combine(folder, "ReportViewer.log"), text.ToString());
            return File.Exists(report) ? 0 : 1;
        }
    }
}
