/*
 * Each test drives the program end to end against a SqlServerStandIn database. It sets up folders
 * and SETTINGS through ServerSide.Use and the local Distributor helper, writes files into
 * Import/RECEIVE and calls run.Run(), then checks the split files in Verified, the copies in
 * WholeFiles, Inspected and Rejected, and the FileWiseHashCode rows. SplitFile both finds each
 * split and checks that its name ends with the MD5 of its lines. The day and month tests run twice
 * over the same input so that the second pass meets the files the first one wrote. The resend test
 * sleeps just over a second between runs so that each run's LastImportDate differs, since its
 * queries take the latest row by that column.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using static FileInspection.Tests.SampleFiles;
using static FileInspection.Tests.ServerSide;

namespace FileInspection.Tests
{
    /// <summary>
    /// Server-side splits of valid files and the FileWiseHashCode register. Sales dates are in the
    /// distributor's DateFormat, dd-MM-yyyy: the day split writes it in the machine's culture, en_IN,
    /// whose date separator is '-'. Bill dates are dd/MM/yyyy, the form the bill split reads.
    /// </summary>
    public class SplitAndHashTests
    {
        /// <summary>
        /// Every distributor row and seeded FileWiseHashCode row in these tests uses this id.
        /// </summary>
        const string DistributorId = "000000000000007";

        /// <summary>
        /// ServerSide.Use must come first: it inserts the SETTINGS rows that later statements
        /// update. TOTALFILES and NoOfFiles are the number of items in the sequence, so
        /// "PR,IN,AD,BL" gives 4. DATEPERIOD runs from 2020 through the year after the current one.
        /// </summary>
        static void Distributor(ProgramRun run, SqlServerStandIn database, string sequence, int fileType = 1, int extension = 3)
        {
            ServerSide.Use(run, database);
            run.Setting("CHECKFILESEQUENCE", sequence);
            run.Setting("TOTALFILES", sequence.Split(',').Length.ToString());
            run.Setting("DATEPERIOD", "2020-" + (DateTime.Today.Year + 1));
            ServerSide.Distributor(database, DistributorId, "D001", "Dist Seven", fileType, extension, sequence, "1", sequence.Split(',').Length, "dd-MM-yyyy");
        }

        [Fact]
        public void DayFilesHoldTheRowsOfTheirDay()
        {
            using (SqlServerStandIn database = new SqlServerStandIn())
            using (ProgramRun run = new ProgramRun(database.ConnectionString))
            {
                // FileExtension 1, TXT: the files and the day files end in .TXT.
                Distributor(run, database, "PR,IN,AD,BL", 1, 1);
                // The value is kept in the NAME column, and ServerSide.Use has already inserted
                // this row as 'False'.
                database.Execute("update SETTINGS set NAME = 'True' where ID = 'IsDifferentialImport'");
                // A second file-type settings row, for the CP sequence with naming 3 and one file.
                // The CMP001 in the CP file's name below is the CMP_PRIMARYFILE value that
                // ServerSide.Use stores.
                ServerSide.Distributor(database, "000000000000000", "", "", 1, 3, "CP", "3", 1, "dd-MM-yyyy");
                // Two runs over the same files: the second finds the day files of the first.
                for (int pass = 0; pass < 2; pass++)
                {
                    // Naming-3 names may go on after the sequence word.
                    run.WriteFile("Import/RECEIVE/ACME_CMP001_CP_0504.txt", Sale("TXT", "C1", "05-04-2024", "S001", "P001"));
                    run.WriteFile("Import/RECEIVE/PR072401.TXT", Product("TXT", "P001", "Soap"));
                    // The last column, address, filled to its width on one line.
                    run.WriteFile("Import/RECEIVE/AD072401.TXT", Retailer("TXT", "R001", "Shop").Substring(0, 152) + "Main Road".PadRight(150, '.'),
                        Retailer("TXT", "R002", "Shop"), Retailer("TXT", "R003", "Shop"));
                    // The two sales fall on the 5th and the 7th, so they go to different day
                    // files.
                    run.WriteFile("Import/RECEIVE/IN072401.TXT", Sale("TXT", "V1", "05-04-2024", "R001", "P001"), Sale("TXT", "V2", "07-04-2024", "R001", "P001"));
                    run.WriteFile("Import/RECEIVE/BL072401.TXT", Bill("TXT", "V1", "05/04/2024"), Bill("TXT", "V2", "07/04/2024"));
                    // Run is expected to return 0 on both passes, including the second, which
                    // finds the first pass's day files already in Verified.
                    Assert.Equal(0, run.Run());
                }
                // The day in the split name is the sale date turned into yyyyMMdd: 05-04-2024
                // becomes 20240405. The CP split keeps the lower-case .txt of its source.
                Assert.StartsWith("C1        05-04-2024S001", Assert.Single(SplitFile(run, "CP_0_20240405_*.txt")));
                // The first retailer line was built from the record's first 152 characters plus
                // the padded address, and the split keeps that address intact at the end.
                Assert.EndsWith("Main Road".PadRight(150, '.'), SplitFile(run, "AD_7_*.TXT")[0]);
                Assert.StartsWith("V1        05-04-2024R001      P001      5", Assert.Single(SplitFile(run, "IN_7_20240405_*.TXT")));
                // The day between the two sales still gets a split file, but it has no lines.
                // SplitFile requires it to exist, so its name ends with the MD5 of an empty
                // string.
                Assert.Empty(SplitFile(run, "IN_7_20240406_*.TXT"));
                Assert.StartsWith("V2        07-04-2024", Assert.Single(SplitFile(run, "IN_7_20240407_*.TXT")));
                // Only hashed names are written, so no split file is named by the day alone.
                Assert.False(File.Exists(run.PathOf("Verified/IN_7_20240405.TXT")));
                // Bill splits keep the dd/MM/yyyy date and are named .txt, although the source
                // file is .TXT.
                Assert.StartsWith("V1        05/04/2024100", Assert.Single(SplitFile(run, "BL_7_20240405_*.txt")));
                Assert.StartsWith("V2        07/04/2024100", Assert.Single(SplitFile(run, "BL_7_20240407_*.txt")));
                // A differential import without approval sends the registered file to WHOLEFILEFOLDERPATH.
                Assert.True(File.Exists(run.PathOf("WholeFiles/IN072401.TXT")));
                // The CP file is also a registered file of the differential import, so it is
                // copied to WholeFiles too.
                Assert.True(File.Exists(run.PathOf("WholeFiles/ACME_CMP001_CP_0504.txt")));
            }
        }

        [Fact]
        public void MonthFilesHoldTheRowsOfTheirMonth()
        {
            using (SqlServerStandIn database = new SqlServerStandIn())
            using (ProgramRun run = new ProgramRun(database.ConnectionString))
            {
                Distributor(run, database, "PR,IN");
                database.Execute("update SETTINGS set NAME = 'True' where ID = 'IsDifferentialImport'");
                // Switches the split to months: rows are grouped by the month of their date rather
                // than by day.
                run.Setting("SPLITFILEPERIOD", "MONTH");
                // Two runs over the same files: the second finds the month files of the first.
                for (int pass = 0; pass < 2; pass++)
                {
                    run.WriteFile("Import/RECEIVE/PR072401.txt", Product("TXT", "P001", "Soap"));
                    // The rows are out of date order: April, then May, then April again.
                    run.WriteFile("Import/RECEIVE/IN072401.txt", Sale("TXT", "V1", "05-04-2024", "R001", "P001"),
                        Sale("TXT", "V3", "05-05-2024", "R001", "P001"), Sale("TXT", "V2", "30-04-2024", "R001", "P001"));
                    Assert.Equal(0, run.Run());
                    // Each pass moves the sales file out of RECEIVE, so the second pass reads only
                    // what it writes again.
                    Assert.False(File.Exists(run.PathOf("Import/RECEIVE/IN072401.txt")));
                }
                // Month splits are named after the source file and the last day of the month:
                // April gives 30-04-2024 and May gives 31-05-2024. V1 and V2 keep their input
                // order, with V3 left out.
                string[] april = SplitFile(run, "IN072401_30-04-2024_*.txt");
                Assert.Equal(new[] { "V1", "V2" }, april.Select(line => line.Substring(0, 2)));
                Assert.StartsWith("V3        05-05-2024", Assert.Single(SplitFile(run, "IN072401_31-05-2024_*.txt")));
            }
        }

        [Fact]
        public void DelimitedFilesAreSplitCopiedAndRegistered()
        {
            using (SqlServerStandIn database = new SqlServerStandIn())
            using (ProgramRun run = new ProgramRun(database.ConnectionString))
            {
                // FileType and FileExtension 2, CSV; the SETTINGS DateFormat stays dd/MM/yyyy.
                Distributor(run, database, "PR,IN,OS,CL", 2, 2);
                // Replaces the helper's year range with a single date in the SETTINGS format,
                // dd/MM/yyyy.
                run.Setting("DATEPERIOD", "01/01/2020");
                database.Execute("update SETTINGS set NAME = 'True' where ID = 'IsDifferentialImport'");
                run.WriteFile("Import/RECEIVE/PR072401.CSV", Product("CSV", "P001", "Soap"));
                run.WriteFile("Import/RECEIVE/IN072401.CSV", Sale("CSV", "V1", "05-04-2024", "R001", "P001"));
                run.WriteFile("Import/RECEIVE/OS072401.CSV", Outstanding("CSV", "R001", "500"));
                run.WriteFile("Import/RECEIVE/CL072401.CSV", Closing("CSV", "P001", "50"));
                Assert.Equal(0, run.Run());
                // In the CSV split, fields stay quoted as in the source.
                Assert.StartsWith("\"V1\",\"05-04-2024\",\"R001\"", Assert.Single(SplitFile(run, "IN_7_20240405_*.CSV")));
                // The OS and CL outputs are named with today's date as yyyyMMdd and end in .txt,
                // not with a date taken from their rows.
                string today = DateTime.Today.ToString("yyyyMMdd");
                Assert.Equal("R001,500,30/04/2024", File.ReadAllText(Assert.Single(Directory.GetFiles(run.PathOf("Verified"), "OS_7_" + today + "_*.txt"))).Trim());
                Assert.Equal("P001,50,30/04/2024", File.ReadAllText(Assert.Single(Directory.GetFiles(run.PathOf("Verified"), "CL_7_" + today + "_*.txt"))).Trim());
                Assert.True(File.Exists(run.PathOf("WholeFiles/OS072401.CSV")));
                Assert.True(File.Exists(run.PathOf("WholeFiles/CL072401.CSV")));
                // The CSV files must register without the error message that
                // EntryInFileWiseHashCode logs.
                Assert.DoesNotContain("EntryInFileWiseHashCode Error", run.Log);
            }
        }

        [Fact]
        public void ValidFileIsRegisteredAndInspectedAndInvalidFileRejected()
        {
            using (SqlServerStandIn database = new SqlServerStandIn())
            using (ProgramRun run = new ProgramRun(database.ConnectionString))
            {
                Distributor(run, database, "PR,IN,DN");
                // V1 is dated the first of this month, V2 the first of last month and V3 the day
                // after that, with quantities 4, 3 and 2.
                DateTime thisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), lastMonth = thisMonth.AddMonths(-1);
                string[] sales =
                {
                    Sale("TXT", "V1", thisMonth.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture), "R001", "P001", "4"),
                    Sale("TXT", "V2", lastMonth.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture), "R001", "P001", "3"),
                    Sale("TXT", "V3", lastMonth.AddDays(1).ToString("dd-MM-yyyy", CultureInfo.InvariantCulture), "R001", "P001", "2")
                };
                run.WriteFile("Import/RECEIVE/PR072401.txt", Product("TXT", "P001", "Soap"));
                run.WriteFile("Import/RECEIVE/IN072401.txt", sales);
                run.WriteFile("Import/RECEIVE/DN072401.txt", Purchase("TXT", "D1", "05-04-2019", "S001", "P001"));
                // An earlier import's row: its FileSize holds that import's size, then the one before.
                database.Execute("insert into FileWiseHashCode (FileName, HashCode, DistributorId, LastImportDate, FileType, FileSize) values ('IN072401.txt', 'old', ?, '2024-01-01 10:00:00', 'IN', '12KB - 10KB')", DistributorId);
                Assert.Equal(0, run.Run());

                // Leaves out the seeded row, so only the row this run added is read.
                object[] sale = Assert.Single(database.Rows("select HashCode, FileSize, MinDate, MaxDate, LM_FileSale, CM_FileSale, Approved, Rejected from FileWiseHashCode where FileName = 'IN072401.txt' and HashCode <> 'old'"));
                // The hash covers the file as written: its lines joined by CRLF, with a trailing
                // CRLF.
                Assert.Equal(Md5(string.Join("\r\n", sales) + "\r\n"), sale[0]);
                // The new FileSize is this import's byte count followed by the first part of the
                // old value: '12KB - 10KB' gives 'nB - 12KB'.
                Assert.Equal(new FileInfo(run.PathOf("Inspected/IN072401.txt")).Length + "B - 12KB", sale[1]);
                // MinDate and MaxDate come back as yyyy-MM-dd strings, covering the earliest and
                // latest sale dates.
                Assert.Equal(lastMonth.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), sale[2]);
                Assert.Equal(thisMonth.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), sale[3]);
                // LM_FileSale is last month's total, 3 + 2 = 5, and CM_FileSale is this month's,
                // 4. Approved and Rejected come back as the strings "true" and "false".
                Assert.Equal(new object[] { 5.0, 4.0, "true", "false" }, sale.Skip(4));
                Assert.False(File.Exists(run.PathOf("Import/RECEIVE/IN072401.txt")));

                // The DN file, whose only row is dated before the DATEPERIOD range, is registered
                // as rejected.
                Assert.Equal("true", Assert.Single(database.Rows("select Rejected from FileWiseHashCode where FileName = 'DN072401.txt'"))[0]);
                // The rejected copy gets a 14-digit suffix after the source name.
                Assert.Matches(@"DN072401_\d{14}\.txt$", Assert.Single(Directory.GetFiles(run.PathOf("Rejected"))));
            }
        }

        [Fact]
        public void SameContentSentAgainTakesTheResendBranches()
        {
            using (SqlServerStandIn database = new SqlServerStandIn())
            using (ProgramRun run = new ProgramRun(database.ConnectionString))
            {
                // The retailer file comes before the sales, so unknown codes are looked up.
                Distributor(run, database, "PR,AD,IN");
                string retailer = Retailer("TXT", "R001", "Shop"), sale = Sale("TXT", "V1", "05-04-2024", "R001", "P009");
                // Counts every FileWiseHashCode row registered under one file name.
                Func<string, int> rows = file => database.Rows("select * from FileWiseHashCode where FileName = ?", file).Count;

                // 1: P009 is not in the product file, so the sales file is rejected.
                run.WriteFile("Import/RECEIVE/PR072401.txt", Product("TXT", "P001", "Soap"));
                run.WriteFile("Import/RECEIVE/AD072401.txt", retailer);
                run.WriteFile("Import/RECEIVE/IN072401.txt", sale);
                Assert.Equal(0, run.Run());
                Assert.Equal("true", Assert.Single(database.Rows("select Rejected from FileWiseHashCode where FileName = 'IN072401.txt'"))[0]);

                // 2: the same sales and retailer files with a product file that knows P009.
                Thread.Sleep(1100);
                run.WriteFile("Import/RECEIVE/PR072401.txt", Product("TXT", "P001", "Soap"), Product("TXT", "P009", "Oil"));
                run.WriteFile("Import/RECEIVE/AD072401.txt", retailer);
                run.WriteFile("Import/RECEIVE/IN072401.txt", sale);
                Assert.Equal(0, run.Run());
                // The unchanged retailer file adds no second row.
                Assert.Equal(1, rows("AD072401.txt"));
                Assert.Equal(new object[] { "true", "false" },
                    database.Rows("select Approved, Rejected from FileWiseHashCode where FileName = 'IN072401.txt' order by LastImportDate desc")[0]);
                // The sales file, sent again after its rejection, gets a second row.
                Assert.Equal(2, rows("IN072401.txt"));

                // 3: the import application has taken the sales file; it comes again.
                Thread.Sleep(1100);
                // Marks only the accepted sales row as taken by the import application.
                database.Execute("update FileWiseHashCode set WinAppImportTime = '2024-04-06 10:00:00' where FileName = 'IN072401.txt' and Rejected = 'false'");
                run.WriteFile("Import/RECEIVE/PR072401.txt", Product("TXT", "P001", "Soap"), Product("TXT", "P009", "Oil"));
                run.WriteFile("Import/RECEIVE/AD072401.txt", retailer);
                run.WriteFile("Import/RECEIVE/IN072401.txt", sale);
                Assert.Equal(0, run.Run());
                // A third row is added, and it is flagged IsReSent.
                Assert.Equal(3, rows("IN072401.txt"));
                Assert.Equal("true", database.Rows("select IsReSent from FileWiseHashCode where FileName = 'IN072401.txt' order by LastImportDate desc")[0][0]);
                Assert.True(File.Exists(run.PathOf("Inspected/IN072401.txt")));
            }
        }
    }
}
