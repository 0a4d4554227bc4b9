/*
 * Seeds the database with two distributors that sell the same item, plus their Sales and
 * CompetitionSales rows, and turns the first split on. It then runs the program twice against that
 * database and reads the day files back through DayFile. The first run must write a file for every
 * day for both distributors and move the received upload to WholeFiles. The second run, after one
 * quantity changes, must rewrite that day's file.
 */
using System.IO;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>FIRSTSPLITIMP=True: one file a day of the financial year, from the sales tables.</summary>
    public class FirstSplitTests
    {
        static string DayFile(ProgramRun run, string pattern)
        {
            // ServerSide.SplitFile supplies the lines of the files that match the pattern, joined
            // here with "\n". A day with no lines therefore compares equal to "", which is how the
            // empty days are asserted.
            return string.Join("\n", ServerSide.SplitFile(run, pattern));
        }

        [Fact]
        public void EachDayOfTheYearGetsItsFilePerDistributor()
        {
            using (SqlServerStandIn database = new SqlServerStandIn())
            using (ProgramRun run = new ProgramRun(database.ConnectionString))
            {
                ServerSide.Use(run, database);
                // Settings rows keep their value in NAME and are keyed by ID.
                database.Execute("update SETTINGS set NAME = 'True' where ID = 'FIRSTSPLITIMP'");
                // The alias matches the prefix of the upload file written further down, which has
                // to end up in WholeFiles.
                database.Execute("insert into SETTINGS values ('COMPANYALIAS', 'ACME')");
                Directory.CreateDirectory(run.PathOf("Verified"));
                // Distributor 7 sends TXT, 8 CSV; both sell item 1 under the code P001, in plain units.
                foreach (string id in new[] { "000000000000007", "000000000000008" })
                {
                    // Distributor 7 gets file type 1 and extension 3, and 8 gets 2 and 4. The
                    // assertions show the first pair giving fixed-width .TXT days and the second
                    // quoted .CSV days.
                    bool text = id.EndsWith("7");
                    database.Execute("insert into PDistributor values (?, ?, ?, 1, 0, 0)", id, text ? "D001" : "D002", text ? "Dist Seven" : "Dist Eight");
                    database.Execute("insert into DistributorFileTypeSettings (DistributorId, FileType, FileExtension, FileSequence, NamingConvension, NoOfFiles, DateFormat) values (?, ?, ?, 'IN', '2', 1, 'dd/MM/yyyy')",
                        id, text ? 1 : 2, text ? 3 : 4);
                    database.Execute("insert into ItemLink values (?, 'P001', 1, '1', 0, 0)", id);
                }
                database.Execute("insert into PItem values (1, 12, 1)");
                string insert = "insert into Sales values (?, 1, 'P001', ?, ?, ?, ?, ?, ?, ?, 12, 10.5)";
                // Each row fills voucher, date, retailer code, quantity, a 0 or 1 column, a code
                // and an optional second date. Every row shares 12 and 10.5.
                database.Execute(insert, "000000000000007", "V1", "2024-04-05 00:00:00", "R001", 5, 0, "C1", "2024-04-05 00:00:00");
                // Traced at the IN_7 day file for this date: 12.5 comes out as 13, and the null
                // second date comes out as blank padding.
                database.Execute(insert, "000000000000007", "V2", "2024-04-07 00:00:00", "R002", 12.5, 1, "C2", null);
                database.Execute(insert, "000000000000008", "V9", "2024-04-05 00:00:00", "R001", 2.5, 0, "C9", "2024-04-05 00:00:00");
                // This row is dated one day after the last day asserted below, and that day's file
                // stays empty.
                database.Execute(insert, "000000000000008", "V8", "2025-04-01 00:00:00", "R001", 2.5, 0, "C8", null);
                database.Execute("insert into PItemCompetition values (1, 12, 1)");
                // A competition row for distributor 8 on the same day lands in the same CSV file
                // as V9, and comes first.
                database.Execute(insert.Replace("Sales", "CompetitionSales"), "000000000000008", "K1", "2024-04-05 00:00:00", "R001", 3, 0, "C7", "2024-04-05 00:00:00");
                run.WriteFile("Import/RECEIVE/ACME_D001_SALE.TXT", "the whole year's upload");

                Assert.Equal(0, run.Run());
                // 2 distributors × 365 days = 730 files, which includes the days with no sales.
                Assert.Equal(2 * 365, Directory.GetFiles(run.PathOf("Verified")).Length);
                // Every TXT field is padded to 10 characters and dates use the dd/MM/yyyy of
                // DateFormat. Only the 12 is padded to 3.
                Assert.Equal("V1        05/04/2024R001      P001      5         0         C1        05/04/202412 10.5      ", DayFile(run, "IN_7_20240405_*.TXT"));
                Assert.Equal("V2        07/04/2024R002      P001      13        1         C2                  12 10.5      ", DayFile(run, "IN_7_20240407_*.TXT"));
                Assert.Equal("", DayFile(run, "IN_7_20240406_*.TXT"));
                // CSV quotes every field, gives the quantity four decimals and the price two.
                Assert.Equal("\"K1\",\"05/04/2024\",\"R001\",\"P001\",\"3.0000\",\"0\",\"C7\",\"05/04/2024\",\"12\",\"10.50\"\n\"V9\",\"05/04/2024\",\"R001\",\"P001\",\"2.5000\",\"0\",\"C9\",\"05/04/2024\",\"12\",\"10.50\"", DayFile(run, "IN_8_20240405_*.CSV"));
                Assert.Equal("", DayFile(run, "IN_8_20250331_*.CSV"));
                Assert.True(File.Exists(run.PathOf("WholeFiles/ACME_D001_SALE.TXT")));

                // A second first split rewrites the day whose rows changed.
                database.Execute("update Sales set SaleQuantity = 7 where Vouchernumber = 'V1'");
                // The rerun works on the same Verified folder, so the changed V1 quantity has to
                // replace the day's earlier content.
                Assert.Equal(0, run.Run());
                Assert.StartsWith("V1        05/04/2024R001      P001      7 ", DayFile(run, "IN_7_20240405_*.TXT"));
            }
        }
    }
}
