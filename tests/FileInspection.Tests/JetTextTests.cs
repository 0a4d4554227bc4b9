/*
 * Runs client-side passes that expect a single product file, once in fixed width (TXT) and once
 * comma separated (CSV). A good file must be logged as perfect with no exception or error text,
 * and then copied to WholeFiles. A row of the wrong width or a blank required column must be
 * logged instead, and the run still exits with 0.
 */
using System.IO;
using Xunit;

namespace FileInspection.Tests
{
    /// <summary>Files read through the Jet text driver's stand-in, as the program reads them.</summary>
    public class JetTextTests
    {
        /// <summary>
        /// Both TOTALFILES settings are 1 and the sequence is only PR, so the run looks for the
        /// product file alone. The extension is the lower-cased type.
        /// </summary>
        static ProgramRun ProductOnly(string fileType)
        {
            ProgramRun run = new ProgramRun();
            run.Setting("CHECKFILESEQUENCE", "PR");
            run.Setting("TOTALFILES", "1");
            run.Dist("TOTALFILES", "1");
            run.Dist("FILETYPE", fileType);
            run.Dist("FILEEXTENSION", fileType.ToLower());
            return run;
        }

        static string Product(string code, string name, string bpc)
        {
            // The fields are 10, 100, 3 and 10 wide, so every row is 123 characters long.
            return code.PadRight(10) + name.PadRight(100) + bpc.PadRight(3) + "1".PadRight(10);
        }

        [Fact]
        public void FixedWidthAndDelimitedProductFilesAreReadAndValid()
        {
            using (ProgramRun run = ProductOnly("TXT"))
            {
                run.WriteFile("Data/PR072401.txt", Product("P001", "Soap 100g", "12"), Product("P002", "Shampoo", "6"));
                Assert.Equal(0, run.Run());
                Assert.Contains("Perfect PR file", run.Log);
                // "xception" matches both "Exception" and "exception".
                Assert.DoesNotContain("xception", run.Log);
                Assert.DoesNotContain("Error", run.Log);
                Assert.True(File.Exists(run.PathOf("WholeFiles/PR072401.txt")));
            }
            using (ProgramRun run = ProductOnly("CSV"))
            {
                // The quoted name keeps its comma, so the row still has four columns.
                run.WriteFile("Data/PR072401.csv", "P001,\"Soap, 100g\",12,1", "P002,Shampoo,6,1");
                Assert.Equal(0, run.Run());
                Assert.Contains("Perfect PR file", run.Log);
                Assert.DoesNotContain("xception", run.Log);
                Assert.DoesNotContain("Error", run.Log);
                Assert.True(File.Exists(run.PathOf("WholeFiles/PR072401.csv")));
            }
        }

        [Fact]
        public void WrongWidthAndBlankRequiredFieldAreReported()
        {
            using (ProgramRun run = ProductOnly("TXT"))
            {
                // The trailing X makes the second row 124 characters long. The log reports it as
                // row 1, so rows are counted from zero.
                run.WriteFile("Data/PR072401.txt", Product("P001", "Soap", "12"), Product("P002", "Shampoo", "6") + "X");
                Assert.Equal(0, run.Run());
                Assert.Contains("PR072401.txt file format not valid, check width at row: 1", run.Log);
                Assert.DoesNotContain("Perfect PR file", run.Log);
                // A failed file stays in Data.
                Assert.True(File.Exists(run.PathOf("Data/PR072401.txt")));
            }
            using (ProgramRun run = ProductOnly("CSV"))
            {
                // The second row leaves the name column empty.
                run.WriteFile("Data/PR072401.csv", "P001,Soap,12,1", "P002,,6,1", "P003,Oil,6,1");
                Assert.Equal(0, run.Run());
                Assert.Contains("Required data in PR072401.csv is blank at column=name", run.Log);
                Assert.DoesNotContain("Perfect PR file", run.Log);
            }
        }
    }
}
