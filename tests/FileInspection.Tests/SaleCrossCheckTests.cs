/*
 * Runs client-side checks of a sales (IN) file against the product (PR) and retailer (AD) masters
 * and against itself, plus the duplicate check on bills (BL). Run writes all four files with
 * naming 1 and TXT through SampleFiles.Use, runs the program once and hands the run back for
 * assertions on the log and on the output files.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;
using static FileInspection.Tests.SampleFiles;

namespace FileInspection.Tests
{
    /// <summary>The checks of a sales file against the masters and itself (client side).</summary>
    public class SaleCrossCheckTests
    {
        /// <summary>
        /// Asserts exit code 0 before returning. The caller disposes the run.
        /// </summary>
        static ProgramRun Run(string[] sales, string[] bills)
        {
            ProgramRun run = new ProgramRun();
            // The retailer file comes before the sales, so the code lookup has both masters.
            Use(run, "1", "TXT", new Dictionary<string, string[]>
            {
                { "PR", new[] { Product("TXT", "P001", "Soap") } },
                { "AD", new[] { Retailer("TXT", "R001", "Shop One"), Retailer("TXT", "R002", "Shop Two") } },
                { "IN", sales },
                { "BL", bills }
            }, "PR,AD,IN,BL");
            Assert.Equal(0, run.Run());
            return run;
        }

        [Fact]
        public void UnknownCodesAreWrittenOutAndFailTheSale()
        {
            // V2 names R009 and P009, which are in neither master. That gives one invoice missing
            // one item code and one invoice missing one customer code.
            using (ProgramRun run = Run(new[] { Sale("TXT", "V1", "05/04/2024", "R001", "P001"), Sale("TXT", "V2", "05/04/2024", "R009", "P009") },
                new[] { Bill("TXT", "V1", "05/04/2024") }))
            {
                Assert.Contains("1 Invoices with missing 1 ItemCode in Product file", run.Log);
                Assert.Contains("1 Invoices with missing 1 CustomerCode in Retailer file", run.Log);
                Assert.DoesNotContain("Perfect IN file", run.Log);
                // Each kind of missing code gets its own CSV under UNKNOWNCODES, named with the
                // distributor code.
                Assert.Contains("V2,05/04/2024,R009,P009,", File.ReadAllText(run.PathOf("UNKNOWNCODES/D001__MissingItemCode.csv")));
                Assert.Contains("V2,05/04/2024,R009,P009,", File.ReadAllText(run.PathOf("UNKNOWNCODES/D001__MissingRetailerCode.csv")));
            }
        }

        [Fact]
        public void DuplicateVoucherInAMonthAndDuplicateLinesFailTheSale()
        {
            string line = Sale("TXT", "V1", "05/04/2024", "R001", "P001");
            // The repeated line is the duplicate item entry. V2 appears on the 6th with R001 and
            // the 20th with R002, the same month with two parties.
            using (ProgramRun run = Run(new[] { line, line, Sale("TXT", "V2", "06/04/2024", "R001", "P001"), Sale("TXT", "V2", "20/04/2024", "R002", "P001") },
                new[] { Bill("TXT", "V1", "05/04/2024") }))
            {
                Assert.Contains("Same Invoice Number with different Party in a month", run.Log);
                // The log gives the month as MM/yyyy and names the second party.
                Assert.Contains("vouchernumber = 'V2' and MonthYear = '04/2024' and vendorcode = 'R002'", run.Log);
                Assert.Contains("Duplicate Item Entry in Invoice in file IN072401.txt", run.Log);
                Assert.DoesNotContain("Perfect IN file", run.Log);
            }
        }

        [Fact]
        public void DuplicateBillIsReported()
        {
            using (ProgramRun run = Run(new[] { Sale("TXT", "V1", "05/04/2024", "R001", "P001") },
                new[] { Bill("TXT", "V1", "05/04/2024"), Bill("TXT", "V1", "05/04/2024", "50") }))
            {
                Assert.Contains("Perfect IN file", run.Log);
                Assert.Contains("BILL file validation  ### Duplicate Item Entry in Invoice in file BL072401.txt", run.Log);
                // The failing bill file keeps every file out of WholeFiles, the perfect IN file
                // included.
                Assert.Empty(Directory.GetFiles(run.PathOf("WholeFiles")));
            }
        }
    }
}
