/*
 * Xunit cases that each set up a ProgramRun with a distributor's sample files, settings and
 * inspection sequence, run it, and check the exit code, the log text and, in most cases, which
 * files land in WholeFiles. Every run is expected to return 0, even when files fail, so outcomes
 * are read from the log: a passing file writes a Perfect line, and a failing one writes a message
 * naming the file, the column and the row. The cases cover a complete set under naming 1 and 2 and
 * both file types, a missing file, mistakes in product, retailer, sale, purchase, bill and balance
 * files, a check that throws, and naming 3 splitting a company purchase file by day.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;
using static FileInspection.Tests.SampleFiles;

namespace FileInspection.Tests
{
    /// <summary>Client-side passes (no database) over one distributor's file set.</summary>
    public class ClientInspectionTests
    {
        /// <summary>
        /// Nine codes, matching the nine Perfect lines and nine whole files
        /// FullSetPassesAndIsCopiedWhole expects, while the other cases pass shorter sequences
        /// naming just the files they supply.
        /// </summary>
        const string Sequence = "PR,IN,DN,OT,RT,AD,BL,OS,CL";

        /// <summary>
        /// Counts only files directly in the folder, because Directory.GetFiles with no search
        /// option does not look into subfolders.
        /// </summary>
        static int FilesIn(ProgramRun run, string folder)
        {
            return Directory.GetFiles(run.PathOf(folder)).Length;
        }

        [Theory]
        [InlineData("1", "TXT")]
        [InlineData("1", "CSV")]
        [InlineData("2", "TXT")]
        [InlineData("2", "CSV")]
        public void FullSetPassesAndIsCopiedWhole(string naming, string fileType)
        {
            using (ProgramRun run = new ProgramRun())
            {
                Use(run, naming, fileType, FullSet(fileType), Sequence);
                Assert.Equal(0, run.Run());
                // The pattern accepts either line ending, so the count of nine holds whether the
                // log lines end in CRLF or LF.
                Assert.Equal(9, Regex.Matches(run.Log, "### Perfect [A-Z]+ file\r?\n").Count);
                Assert.Equal(9, FilesIn(run, "WholeFiles"));
                Assert.True(File.Exists(run.PathOf("WholeFiles/" + FileName(naming, "BL", fileType))));
            }
        }

        [Theory]
        [InlineData("1", "BL07*.txt file not present")]
        [InlineData("2", "ACME_D001_BILL.txt file not present")]
        public void MissingFileIsListedAndNothingIsInspected(string naming, string line)
        {
            using (ProgramRun run = new ProgramRun())
            {
                Dictionary<string, string[]> files = FullSet("TXT");
                Use(run, naming, "TXT", files, Sequence);
                // The BL file is deleted after setup, leaving eight of nine, and the expected line
                // names it as BL07*.txt under naming 1 and ACME_D001_BILL.txt under naming 2.
                File.Delete(run.PathOf("Data/" + FileName(naming, "BL", "TXT")));
                Assert.Equal(0, run.Run());
                Assert.Contains("No. of Files does not match requirement of 9 files", run.Log);
                Assert.Contains(line, run.Log);
                Assert.DoesNotContain("Perfect", run.Log);
                Assert.Equal(0, FilesIn(run, "WholeFiles"));
            }
        }

        [Theory]
        [InlineData("TXT", "AD072401.txt file format not valid, check width at row: 0", "Duplicate code P001 in PR072401.txt")]
        [InlineData("CSV", "Required data in AD072401.csv is blank at column=name : row= 2", "Duplicate code P001 in PR072401.csv")]
        public void RetailerAndProductMistakesAreReported(string fileType, string retailerError, string productError)
        {
            using (ProgramRun run = new ProgramRun())
            {
                // Both products use code P001, which gives the duplicate error. For TXT the first
                // retailer line gets one extra character and the width error is expected at row 0,
                // while for CSV the second retailer's blank name is expected at row 2.
                Use(run, "1", fileType, new Dictionary<string, string[]>
                {
                    { "PR", new[] { Product(fileType, "P001", "Soap"), Product(fileType, "P001", "Oil") } },
                    { "AD", new[] { Retailer(fileType, "R001", "Shop") + (fileType == "TXT" ? "X" : ""), Retailer(fileType, "R002", "") } }
                }, "PR,AD");
                Assert.Equal(0, run.Run());
                Assert.Contains(productError, run.Log);
                Assert.Contains(retailerError, run.Log);
                Assert.Contains("AD file not present or invalid", run.Log);
                Assert.DoesNotContain("Perfect", run.Log);
            }
        }

        [Theory]
        [InlineData("TXT", "Invalid Number in IN072401.txt is at column=salequantity : row= 2",
            "Invalid Date, not in valid Date Range in DN072401.txt  at column=Voucherdate : row= 1",
            "Invoice Date in OT072401.txt can not be greater than today at column=Voucherdate : row= 1")]
        [InlineData("CSV", "Required data blank in IN072401.csv is at column=salequantity : row= 2",
            "Invalid Date 4, Not allowed date Less than 01-Jan-2020 in DN072401.csv  at column=Voucherdate : row= 1",
            "Invoice Date 2 in OT072401.csv can not be greater than today at column=Voucherdate : row= 1")]
        public void SaleMistakesAreReported(string fileType, string saleError, string purchaseError, string adjustmentError)
        {
            using (ProgramRun run = new ProgramRun())
            {
                // Tomorrow's date keeps the OT voucher in the future on whatever day this runs,
                // which the expected greater-than-today error needs.
                string tomorrow = Date(DateTime.Today.AddDays(1));
                Use(run, "1", fileType, new Dictionary<string, string[]>
                {
                    { "PR", new[] { Product(fileType, "P001", "Soap") } },
                    { "IN", new[] { Sale(fileType, "V1", "05/04/2024", "R001", "P001"), Sale(fileType, "V2", "05/04/2024", "R001", "P001", "abc") } },
                    { "DN", new[] { Purchase(fileType, "D1", "05/04/2019", "S001", "P001") } },
                    { "OT", new[] { Sale(fileType, "O1", tomorrow, "R001", "P001") } },
                    { "RT", new[] { Return(fileType, "T1", "05/04/2024", "", "P001") } }
                }, "PR,IN,DN,OT,RT");
                // For TXT the date period runs from 2020 to two years past the current year, and
                // the 2019 DN voucher is expected to fall outside it; the CSV case instead expects
                // a message naming 01-Jan-2020 as the lower limit.
                if (fileType == "TXT")
                    run.Setting("DATEPERIOD", "2020-" + (DateTime.Today.Year + 2));
                Assert.Equal(0, run.Run());
                Assert.Contains("Perfect PR file", run.Log);
                Assert.Contains(saleError, run.Log);
                Assert.Contains(purchaseError, run.Log);
                Assert.Contains(adjustmentError, run.Log);
                Assert.Contains("Required data blank in RT072401." + fileType.ToLower() + " is at column=vendorcode : row= 1", run.Log);
                // Exactly one Perfect line is expected, because the PR file passes and each of the
                // other four files carries a mistake.
                Assert.Single(Regex.Matches(run.Log, "Perfect").Cast<Match>());
                Assert.Equal(0, FilesIn(run, "WholeFiles"));
            }
        }

        [Theory]
        [InlineData("TXT", "OS072401.txt file format not valid, check width at", "Required data in CL072401.txt is blank at column=ClosingStock : row= 3")]
        [InlineData("CSV", "Required data in OS072401.csv is blank at column=Outstanding : row= 3", "Required data in CL072401.csv is blank at column=ClosingStock : row= 3")]
        public void BillAndBalanceMistakesAreReported(string fileType, string outstandingError, string closingError)
        {
            using (ProgramRun run = new ProgramRun())
            {
                Use(run, "1", fileType, new Dictionary<string, string[]>
                {
                    { "BL", new[] { Bill(fileType, "V1", "05/04/2024", "") } },
                    { "OS", new[] { Outstanding(fileType, "R001", "500") + (fileType == "TXT" ? "1" : ""), Outstanding(fileType, "R002", ""), Outstanding(fileType, "R003", "5") } },
                    { "CL", new[] { Closing(fileType, "P001", "5"), Closing(fileType, "P002", ""), Closing(fileType, "P003", "5") } }
                }, "BL,OS,CL");
                Assert.Equal(0, run.Run());
                Assert.Contains("Required data blank in BL072401." + fileType.ToLower() + " is at column=invoiceAmount : row= 1", run.Log);
                Assert.Contains(outstandingError, run.Log);
                Assert.Contains(closingError, run.Log);
                Assert.DoesNotContain("Perfect", run.Log);
            }
        }

        [Theory]
        [InlineData("TXT", "PRODUCT", "PR")]
        [InlineData("CSV", "PRODUCT", "PR")]
        [InlineData("TXT", "SALES", "IN")]
        [InlineData("CSV", "SALES", "IN")]
        public void FileWhoseCheckFailsIsNotValid(string fileType, string layout, string code)
        {
            using (ProgramRun run = new ProgramRun())
            {
                Use(run, "1", fileType, new Dictionary<string, string[]>
                {
                    { "PR", new[] { Product(fileType, "P001", "Soap") } },
                    { "IN", new[] { Sale(fileType, "V1", "05/04/2024", "R001", "P001") } }
                }, "PR,IN");
                // A WIDTH that is no number makes the check throw.
                XDocument settings = XDocument.Load(run.PathOf("Settings.xml"));
                settings.Root.Elements(layout).Last().Element("WIDTH").Value = "x";
                settings.Save(run.PathOf("Settings.xml"));
                Assert.Equal(0, run.Run());
                // The parse failure's message is expected in the inspection log rather than the
                // application error log, which must stay empty, and nothing is copied whole.
                Assert.Contains("Input string was not in a correct format.", run.Log);
                Assert.DoesNotContain("Perfect " + code + " file", run.Log);
                Assert.Equal("", run.AppErrorLog);
                Assert.Equal(0, FilesIn(run, "WholeFiles"));
            }
        }

        [Fact]
        public void NamingThreeCompanyPurchaseFileIsSplitByDayAndMovedWhole()
        {
            using (ProgramRun run = new ProgramRun())
            {
                run.Setting("FILENAMING", "3");
                run.Setting("DATEPERIOD", "01/01/2020");
                run.Dist("TOTALFILES", "0");
                run.Dist("FILETYPE", "CSV");
                run.Dist("FILEEXTENSION", "csv");
                run.Dist("DATEFORMAT", "dd-MM-yyyy");
                run.Dist("VERIFIEDFOLDERPATH", run.PathOf("Verified"));
                // Read as dd-MM-yyyy, the two rows fall on 20240405 and 20240407, so one split
                // file is expected for each of those days and none for 20240406 between them.
                run.WriteFile("Data/ACME_D001_COMPURCHASE1.csv", Sale("CSV", "C1", "05-04-2024", "S001", "P001"), Sale("CSV", "C2", "07-04-2024", "S001", "P001"));
                Assert.Equal(0, run.Run());
                Assert.Contains("Perfect COMPANY PURCHASE file", run.Log);
                Assert.StartsWith("\"C1\",\"05-04-2024\",\"S001\"", Assert.Single(ServerSide.SplitFile(run, "CP_7_20240405_*.csv")));
                Assert.Empty(ServerSide.SplitFile(run, "CP_7_20240406_*.csv"));
                Assert.StartsWith("\"C2\",\"07-04-2024\"", Assert.Single(ServerSide.SplitFile(run, "CP_7_20240407_*.csv")));
                // The source file itself is also expected in WholeFiles under its own name.
                Assert.True(File.Exists(run.PathOf("WholeFiles/ACME_D001_COMPURCHASE1.csv")));
            }
        }
    }
}
