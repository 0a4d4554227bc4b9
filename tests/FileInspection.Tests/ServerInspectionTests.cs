/*
 * Runs server-side passes: the program gets the database's connection string, ServerSide.Use
 * prepares the run against it, and ServerSide.Distributor adds the distributor rows. Input files
 * go into Import/RECEIVE. The tests check that a missing settings row, table or folder stops the
 * pass before any inspection. They also cover inspecting several distributors, including one with
 * a bad file type and the company entry, checking each distributor's sales only against its own
 * masters, and accepting unknown codes within their limits.
 */
using System.IO;
using Xunit;
using static FileInspection.Tests.SampleFiles;

namespace FileInspection.Tests
{
    /// <summary>Server-side passes against the SQL Server stand-in.</summary>
    public class ServerInspectionTests
    {
        /// <summary>
        /// Each case removes one prerequisite and names the log line expected for it. The folder
        /// case gets the full path appended during the test.
        /// </summary>
        [Theory]
        [InlineData("row", "Settings does not Exist :PRUNKLimit, ")]
        [InlineData("table", "Settings does not Exist :Table:SPLITFILEINFO, ")]
        [InlineData("folder", "Folder does not Exist :,")]
        public void MissingSettingTableOrFolderStopsThePass(string missing, string line)
        {
            using (SqlServerStandIn database = new SqlServerStandIn())
            using (ProgramRun run = new ProgramRun(database.ConnectionString))
            {
                ServerSide.Use(run, database);
                // The arguments are id, code, name, file type, extension, sequence, naming scheme
                // and file count.
                ServerSide.Distributor(database, "000000000000007", "D001", "Dist Seven", 1, 3, "PR", "1", 1);
                run.WriteFile("Import/RECEIVE/PR072401.txt", Product("TXT", "P001", "Soap"));
                if (missing == "row")
                    database.Execute("delete from SETTINGS where ID = 'PRUNKLimit'");
                else if (missing == "table")
                    database.Execute("drop table SPLITFILEINFO");
                else
                {
                    // Deleting without recursion throws if Rejected has any content.
                    Directory.Delete(run.PathOf("Rejected"));
                    line += run.PathOf("Rejected");
                }
                Assert.Equal(0, run.Run());
                Assert.Contains(line, run.Log);
                // The pass stops before inspection starts, so the received file stays where it
                // was.
                Assert.DoesNotContain("Inspection Started", run.Log);
                Assert.True(File.Exists(run.PathOf("Import/RECEIVE/PR072401.txt")));
            }
        }

        [Theory]
        [InlineData("1", "TXT")]
        [InlineData("2", "CSV")]
        public void ActiveDistributorsAndTheCompanyFilesAreInspected(string naming, string fileType)
        {
            using (SqlServerStandIn database = new SqlServerStandIn())
            using (ProgramRun run = new ProgramRun(database.ConnectionString))
            {
                ServerSide.Use(run, database);
                // Naming 1 uses type codes in the sequence and naming 2 uses the words.
                string sequence = naming == "1" ? "PR,IN" : "PRODUCT,SALE";
                int type = fileType == "TXT" ? 1 : 2, extension = fileType == "TXT" ? 3 : 4;
                run.Setting("CHECKFILESEQUENCE", sequence);
                run.Setting("TOTALFILES", "2");
                run.Setting("SPLITFILEPERIOD", "");
                // The delimited checks, the company file's too, read the first DATEPERIOD part as
                // the earliest date.
                if (fileType == "CSV")
                    run.Setting("DATEPERIOD", "01/01/2020");
                ServerSide.Distributor(database, "000000000000007", "D001", "Dist Seven", type, extension, sequence, naming, 2);
                ServerSide.Distributor(database, "000000000000008", "D002", "Dist Eight", type, extension, sequence, naming, 2);
                // File type 5 gives the "FILETYPE not specified" log line for D003, so its files
                // are not inspected.
                ServerSide.Distributor(database, "000000000000009", "D003", "Dist Nine", 5, extension, sequence, naming, 2);
                // This row, with sequence CP, naming 3 and one file, is the one whose file is
                // logged as the company purchase file and copied to WholeFiles.
                ServerSide.Distributor(database, "000000000000000", "", "", type, extension, "CP", "3", 1);
                string product = naming == "1" ? "PR072401." : "ACME_D001_PRODUCT.", sale = naming == "1" ? "IN072401." : "ACME_D001_SALE.";
                run.WriteFile("Import/RECEIVE/" + product + fileType.ToLower(), Product(fileType, "P001", "Soap"));
                run.WriteFile("Import/RECEIVE/" + sale + fileType.ToLower(), Sale(fileType, "V1", "05/04/2024", "R001", "P001"));
                // D002 gets only a product file, so its sale file is reported missing, as
                // IN08*.ext under naming 1 or by its full name under naming 2.
                run.WriteFile("Import/RECEIVE/" + (naming == "1" ? "PR082401." : "ACME_D002_PRODUCT.") + fileType.ToLower(), Product(fileType, "P001", "Soap"));
                run.WriteFile("Import/RECEIVE/ACME_CMP001_CP." + fileType.ToLower(), Sale(fileType, "C1", "05/04/2024", "S001", "P001"));

                Assert.Equal(0, run.Run());
                Assert.Contains("Dist Seven : D001 Inspection Started", run.Log);
                Assert.Contains(naming == "1" ? "Perfect IN file" : "Perfect SALE file", run.Log);
                // The passed sale file is moved to Inspected.
                Assert.True(File.Exists(run.PathOf("Inspected/" + sale + fileType.ToLower())));
                Assert.Contains(naming == "1" ? "IN08*." + fileType.ToLower() + " file not present" : "ACME_D002_SALE.csv file not present", run.Log);
                Assert.Contains("FILETYPE not specified for D003, Can Not Inspect File", run.Log);
                Assert.Contains("Perfect COMPANY PURCHASE file", run.Log);
                Assert.True(File.Exists(run.PathOf("WholeFiles/ACME_CMP001_CP." + fileType.ToLower())));
                // D001 was given two files and gets two hash rows.
                Assert.Equal(2, database.Rows("select * from FileWiseHashCode where DistributorId = '000000000000007'").Count);
            }
        }

        [Fact]
        public void EachDistributorsSalesAreCheckedOnTheirOwn()
        {
            using (SqlServerStandIn database = new SqlServerStandIn())
            using (ProgramRun run = new ProgramRun(database.ConnectionString))
            {
                ServerSide.Use(run, database);
                run.Setting("CHECKFILESEQUENCE", "PR,IN,AD");
                run.Setting("TOTALFILES", "3");
                foreach (string id in new[] { "07", "08" })
                {
                    // The id "07" builds the code D007, the 15-character id 000000000000007 and
                    // files named like PR072401.txt. "08" works the same way.
                    ServerSide.Distributor(database, "0000000000000" + id, "D0" + id, "Dist " + id, 1, 3, "PR,IN,AD", "1", 3);
                    run.WriteFile("Import/RECEIVE/PR" + id + "2401.txt", Product("TXT", "P001", "Soap"));
                    // Each sale refers to a retailer found only in its own distributor's AD file.
                    // Both sales pass only if each is checked against its own masters.
                    run.WriteFile("Import/RECEIVE/IN" + id + "2401.txt", Sale("TXT", "V1", "05/04/2024", "R" + id, "P001"));
                    run.WriteFile("Import/RECEIVE/AD" + id + "2401.txt", Retailer("TXT", "R" + id, "Shop"));
                }
                // A file more than the sequence names: the sequence is still walked once.
                run.WriteFile("Import/RECEIVE/RT072401.txt", Return("TXT", "T1", "05/04/2024", "R07", "P001"));
                Assert.Equal(0, run.Run());
                // Splitting on the phrase gives one more piece than its count, so 2 means both
                // distributors' sales passed.
                Assert.Equal(2, run.Log.Split(new[] { "Perfect IN file" }, System.StringSplitOptions.None).Length - 1);
                Assert.True(File.Exists(run.PathOf("Inspected/IN082401.txt")));
            }
        }

        [Fact]
        public void UnknownCodesWithinTheLimitsPass()
        {
            using (SqlServerStandIn database = new SqlServerStandIn())
            using (ProgramRun run = new ProgramRun(database.ConnectionString))
            {
                ServerSide.Use(run, database);
                // Limits of 1 allow one unknown item code and one unknown retailer code.
                database.Execute("update SETTINGS set NAME = '1' where ID in ('ADUNKLimit', 'PRUNKLimit')");
                run.Setting("CHECKFILESEQUENCE", "PR,AD,IN");
                run.Setting("TOTALFILES", "3");
                ServerSide.Distributor(database, "000000000000007", "D001", "Dist Seven", 1, 3, "PR,AD,IN", "1", 3);
                run.WriteFile("Import/RECEIVE/PR072401.txt", Product("TXT", "P001", "Soap"));
                run.WriteFile("Import/RECEIVE/AD072401.txt", Retailer("TXT", "R001", "Shop"));
                // V2 carries exactly one unknown retailer code (R009) and one unknown item code
                // (P009).
                run.WriteFile("Import/RECEIVE/IN072401.txt", Sale("TXT", "V1", "05/04/2024", "R001", "P001"), Sale("TXT", "V2", "05/04/2024", "R009", "P009"));
                Assert.Equal(0, run.Run());
                Assert.Contains("1 ItemCode will internally get created", run.Log);
                Assert.Contains("1 CustomerCode will internally get created", run.Log);
                Assert.Contains("Perfect IN file", run.Log);
                // Under Import, the file name joins the distributor code and name, space included,
                // before MissingItemCode.
                Assert.Contains("V2,05/04/2024,R009,P009,", File.ReadAllText(run.PathOf("Import/UNKNOWNCODES/D001_Dist Seven_MissingItemCode.csv")));
            }
        }
    }
}
