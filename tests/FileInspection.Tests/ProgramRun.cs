/*
 * Gives each test its own temporary folder holding the built FileInspection.exe, its two settings
 * files and a generated config. Tests call it in this order: construct, adjust settings with
 * Setting and Dist, write inputs with WriteFile, call Run, then read Log, AppErrorLog or files.
 * Dispose deletes the folder. Run starts the program under Mono with MONO_IOMAP=all and the en_IN
 * locale, waits for it and returns its exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace FileInspection.Tests
{
    /// <summary>
    /// One copy of the built program in a temp folder, started as the README starts it: Mono,
    /// MONO_IOMAP=all and the en_IN culture, on the DISPLAY that the test run has (Xvfb).
    /// </summary>
    public sealed class ProgramRun : IDisposable
    {
        public readonly string Folder;

        public ProgramRun(string connectionString = "")
        {
            // The "N" format gives 32 hex digits with no hyphens, so each instance's folder name
            // is unique.
            Folder = Path.Combine(Path.GetTempPath(), "fi-" + Guid.NewGuid().ToString("N"));
            // The build output is found from the assembly that holds MainForm, with its CodeBase
            // URI turned into a local path.
            string built = Path.GetDirectoryName(new Uri(typeof(MainForm).Assembly.CodeBase).LocalPath);
            Directory.CreateDirectory(Folder);
            // Data and WholeFiles exist before any test writes or asserts on them.
            Directory.CreateDirectory(Path.Combine(Folder, "Data"));
            Directory.CreateDirectory(Path.Combine(Folder, "WholeFiles"));
            foreach (string name in new[] { "FileInspection.exe", "Settings.xml", "DistSettings.xml" })
                File.Copy(Path.Combine(built, name), Path.Combine(Folder, name));
            // The config holds one appSettings entry, ConnectionString. It is empty unless a
            // database's connection string is passed in.
            new XDocument(new XElement("configuration", new XElement("appSettings",
                new XElement("add", new XAttribute("key", "ConnectionString"), new XAttribute("value", connectionString)))))
                .Save(Path.Combine(Folder, "FileInspection.exe.config"));
        }

        public string PathOf(string relative)
        {
            return Path.Combine(Folder, relative);
        }

        public void Setting(string name, string value)
        {
            SetElement("Settings.xml", "Settings", name, value);
        }

        public void Dist(string name, string value)
        {
            SetElement("DistSettings.xml", "DistSettings", name, value);
        }

        void SetElement(string file, string table, string name, string value)
        {
            XDocument doc = XDocument.Load(PathOf(file));
            // Handles both layouts: the root is the table element itself, or the root holds it as
            // a child.
            XElement row = doc.Root.Name == table ? doc.Root : doc.Root.Element(table);
            // SetElementValue adds the element when it is missing and replaces its value
            // otherwise.
            row.SetElementValue(name, value);
            doc.Save(PathOf(file));
        }

        public void WriteFile(string relative, params string[] lines)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(relative)));
            // Lines end in CRLF, the last line included. Passing no lines writes a lone CRLF.
            File.WriteAllText(PathOf(relative), string.Join("\r\n", lines) + "\r\n");
        }

        public int Run()
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "FileInspection.exe");
            start.WorkingDirectory = Folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            // MONO_IOMAP=all makes Mono match file paths without regard to case and accept
            // backslash separators.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["LANG"] = "en_IN.UTF-8";
            using (Process process = Process.Start(start))
            {
                // Both pipes are drained so the program cannot block writing to a full pipe.
                process.StandardOutput.ReadToEndAsync();
                process.StandardError.ReadToEndAsync();
                // After 120 s the process is killed and the test fails with TimeoutException.
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("FileInspection.exe did not exit");
                }
                return process.ExitCode;
            }
        }

        public string Log
        {
            get
            {
                // Reads today's log, named with yyyyMMdd. A missing log reads as "".
                string log = PathOf("Log/InspectionLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
                return File.Exists(log) ? File.ReadAllText(log) : "";
            }
        }

        public string AppErrorLog
        {
            get { return File.Exists(PathOf("Log/AppErrorLog.txt")) ? File.ReadAllText(PathOf("Log/AppErrorLog.txt")) : ""; }
        }

        public void Dispose()
        {
            // IOException during deletion is ignored. Other exceptions still propagate.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
