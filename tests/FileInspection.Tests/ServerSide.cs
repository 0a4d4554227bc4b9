using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>
    /// A server-side setup: the SETTINGS rows and folders the program checks, with the import
    /// folder's RECEIVE and Receive spellings (both used by the code) naming one folder.
    /// </summary>
    public static class ServerSide
    {
        public static string Receive(ProgramRun run)
        {
            return run.PathOf("Import/RECEIVE");
        }

        public static void Use(ProgramRun run, SqlServerStandIn database)
        {
            Directory.CreateDirectory(Receive(run));
            Process.Start("ln", "-s RECEIVE \"" + run.PathOf("Import/Receive") + "\"").WaitForExit();
            Directory.CreateDirectory(run.PathOf("Inspected"));
            Directory.CreateDirectory(run.PathOf("Rejected"));
            string[,] settings =
            {
                { "FIRSTSPLITIMP", "False" }, { "IFIToolEXEPath", "" }, { "DateFormat", "dd/MM/yyyy" },
                { "LOGFILEMAILID", "ops@example.com" }, { "ADUNKLimit", "0" }, { "PRUNKLimit", "0" },
                { "IMPORTPATH", run.PathOf("Import") }, { "InspectedFilePath", run.PathOf("Inspected") },
                { "RECEIVEPATH", Receive(run) }, { "ApprovalRequired", "False" }, { "IsDifferentialImport", "False" },
                { "RejectedFilePath", run.PathOf("Rejected") }, { "CMP_PRIMARYFILE", "CMP001" }
            };
            for (int i = 0; i < settings.GetLength(0); i++)
                database.Execute("insert into SETTINGS values (?, ?)", settings[i, 0], settings[i, 1]);
            run.Setting("IMPORTAT", "SERVER");
            run.Setting("FOLDERPATH", Receive(run));
            // Absolute: Mono maps the code's backslashes in File.Move only on absolute paths.
            run.Setting("VERIFIEDFOLDERPATH", run.PathOf("Verified"));
            run.Setting("WHOLEFILEFOLDERPATH", run.PathOf("WholeFiles"));
        }

        public static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// The one file of VERIFIEDFOLDERPATH matching the pattern; its name ends with the MD5 of
        /// its lines joined without breaks, then its extension.
        /// </summary>
        public static string[] SplitFile(ProgramRun run, string pattern)
        {
            string file = Assert.Single(Directory.GetFiles(run.PathOf("Verified"), pattern));
            string[] lines = File.ReadAllLines(file);
            Assert.EndsWith("_" + Md5(string.Concat(lines)) + Path.GetExtension(file), file);
            return lines;
        }

        /// <summary>An active distributor and its DistributorFileTypeSettings row (file type ids of FileTypeMaster).</summary>
        public static void Distributor(SqlServerStandIn database, string id, string erpCode, string name, int fileType, int extension,
            string sequence, string naming, int files, string dateFormat = "dd/MM/yyyy")
        {
            if (id != "000000000000000")
                database.Execute("insert into PDistributor values (?, ?, ?, 1, 0, 0)", id, erpCode, name);
            database.Execute("insert into DistributorFileTypeSettings (DistributorId, FileType, FileExtension, FileSequence, NamingConvension, NoOfFiles, DateFormat) values (?, ?, ?, ?, ?, ?, ?)",
                id, fileType, extension, sequence, naming, files, dateFormat);
        }
    }
}
