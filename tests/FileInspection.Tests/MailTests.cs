/*
 * Runs a client-side pass whose product file has a blank name, with SENDMAILFLAG on, so that the
 * program sends its error mail. The first test starts Python's smtpd DebuggingServer on a free
 * loopback port and waits until it accepts connections. It then runs the program and collects the
 * printed message until "END MESSAGE" appears. The second test points the program at a port where
 * nothing listens and checks that the failure reaches both logs.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using static FileInspection.Tests.SampleFiles;

namespace FileInspection.Tests
{
    /// <summary>The error mail of a client-side pass, through Python's SMTP debugging server.</summary>
    public class MailTests
    {
        /// <summary>
        /// Port 0 lets the system choose an unused loopback port. The listener is stopped again so
        /// that the SMTP server can bind that port.
        /// </summary>
        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // An invalid product file, SENDMAILFLAG=YES; SMTPSERVERPORT counts only with a user and a password.
        static ProgramRun InvalidProductFile(int port)
        {
            ProgramRun run = new ProgramRun();
            // The second product has an empty name, and that is the blank-column error the mail
            // must carry.
            Use(run, "1", "TXT", new System.Collections.Generic.Dictionary<string, string[]>
            {
                { "PR", new[] { Product("TXT", "P001", "Soap"), Product("TXT", "P002", "") } }
            }, "PR");
            run.Setting("SMTPSERVERPORT", port.ToString());
            run.Setting("SMTPUSERID", "inspector@example.com");
            // A user and a password are set so that SMTPSERVERPORT is honoured.
            run.Setting("SMTPPASSWORD", "secret");
            run.Dist("SENDMAILFLAG", "YES");
            run.Dist("ERRORLOGEMAILID", "errors@example.com");
            return run;
        }

        [Fact]
        public void ErrorMailReachesTheSmtpServer()
        {
            int port = FreePort();
            StringBuilder received = new StringBuilder();
            // -u turns off Python's output buffering, so each printed line reaches
            // OutputDataReceived straight away.
            ProcessStartInfo start = new ProcessStartInfo("python3", "-u -m smtpd -n -c DebuggingServer 127.0.0.1:" + port);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process smtp = Process.Start(start))
            using (ProgramRun run = InvalidProductFile(port))
            {
                // The handler runs on another thread while the wait loop reads the builder, so
                // both sides lock it.
                smtp.OutputDataReceived += (sender, e) => { lock (received) received.AppendLine(e.Data); };
                smtp.BeginOutputReadLine();
                // Stderr is drained so the child never blocks on a full pipe.
                smtp.StandardError.ReadToEndAsync();
                try
                {
                    // Waits up to 100 × 100 ms = 10 s for the server to accept connections before
                    // the program runs.
                    for (int i = 0; i < 100 && !Accepts(port); i++)
                        Thread.Sleep(100);
                    Assert.Equal(0, run.Run());
                    // Waits up to 5 s more for the end marker that the debugging server prints
                    // after each message.
                    for (int i = 0; i < 50 && !received.ToString().Contains("END MESSAGE"); i++)
                        Thread.Sleep(100);
                }
                finally
                {
                    // Killing in finally stops the server even when the run or a wait throws.
                    smtp.Kill();
                }
                string mail = received.ToString();
                Assert.Contains("Subject: ACME Error Log", mail);
                Assert.Contains("To: <errors@example.com>", mail);
                Assert.Contains("Required data in PR072401.txt is blank at column=name", mail);
                Assert.Contains("Mail Sent Succesufully to  ### errors@example.com", run.Log);
            }
        }

        /// <summary>
        /// Returns true once a connection succeeds. A refused connection raises SocketException,
        /// which gives false.
        /// </summary>
        static bool Accepts(int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void UnsentMailIsLogged()
        {
            // Nothing listens on the fresh port, so sending fails.
            using (ProgramRun run = InvalidProductFile(FreePort()))
            {
                Assert.Equal(0, run.Run());
                Assert.Contains("Error Mail Not Sent to  ### errors@example.com", run.Log);
                // The AppErrorLog line has two spaces after "Error", unlike the line in Log.
                Assert.Contains("Error  Mail Not Sent to  ### errors@example.com", run.AppErrorLog);
            }
        }
    }
}
