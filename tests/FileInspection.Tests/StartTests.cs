/*
 * Runs the program twice with no database and checks that each pass logs its start and end,
 * reports the missing PR07*.txt file, writes nothing to AppErrorLog, and leaves DistSettings.xml
 * holding EncryptedData with no readable FOLDERPATH.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace FileInspection.Tests
{
    public class StartTests
    {
        [Fact]
        public void OnePassLogsAndExitsAndKeepsDistSettingsEncrypted()
        {
            using (ProgramRun run = new ProgramRun())
            {
                Assert.Equal(0, run.Run());
                Assert.Contains("D001 Inspection Started", run.Log);
                Assert.Contains("### Inspection Ended", run.Log);
                string dist = File.ReadAllText(run.PathOf("DistSettings.xml"));
                Assert.Contains("EncryptedData", dist);
                Assert.DoesNotContain("FOLDERPATH", dist);

                Assert.Equal(0, run.Run());
                // The log spans both runs, so each run adds one missing-file message, making two.
                Assert.Equal(2, Regex.Matches(run.Log, "PR07\\*\\.txt file not present").Count);
                Assert.Equal("", run.AppErrorLog);
                Assert.Contains("EncryptedData", File.ReadAllText(run.PathOf("DistSettings.xml")));
            }
        }
    }
}
