/*
 * Each test copies the sample XML logs under TestCaseLogs into a new temp folder. Run then sets
 * EMAIL_FILE and builds HTMLEmailResults the way the example does. A null copy folder means no
 * copy and null recipients mean no email. Each test then inspects the HTML pages written beside
 * the logs, copied under a copy folder, or mailed to a minimal SMTP receiver on loopback. The
 * fixed counts of 8 passed, 1 failed and 1 skipped appear as a total of 10 in both the pages and
 * the subject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using QC.QTMInterface;
using Xunit;

namespace XmlForDB.Tests
{
    /// <summary>
    /// Runs HTMLEmailResults on a copy of the example's sample logs, as the example starts it.
    /// </summary>
    public class PlanResultsTests
    {
        readonly string _root;

        /// <summary>
        /// Pages are written beside the logs, so each test runs on its own copy of the sample.
        /// </summary>
        public PlanResultsTests()
        {
            // xUnit builds a new instance for each test, and "N" formats the GUID as 32 digits
            // without hyphens, so every test gets its own empty folder.
            _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles("TestCaseLogs", "*.xml", SearchOption.AllDirectories))
            {
                // file is relative, such as TestCaseLogs/Results.xml, so the TestCaseLogs level is
                // kept under _root.
                string target = Path.Combine(_root, file);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        string SummaryLog
        {
            get { return Path.Combine(_root, "TestCaseLogs", "Results.xml"); }
        }

        void Run(string emailFile, string copyFolder, string sendMailTo, string build, bool emailCurrentUser = true)
        {
            GlobalInformation.SetGlobalVariable("EMAIL_FILE", emailFile);
            HtmlLogData logData = new HtmlLogData { testPlanName = "Nightly", result = "Failed", passed = 8, failed = 1, skipped = 1, sendMailTo = sendMailTo, reportingMetaBuild = build };
            // Without a copy folder, the first argument falls back to the run folder, as the
            // example passes the current folder. The copy flag and the email flag come from
            // whether copyFolder and sendMailTo are null.
            new HTMLEmailResults(copyFolder ?? _root, _root, "TestResults.xsl", sendMailTo, emailCurrentUser, sendMailTo != null, copyFolder != null).CopyAndEmailTestPlanResults(logData);
        }

        [Fact]
        public void PagesWithTheHeaderAreWrittenBesideEachLogAndItsTestCaseLogs()
        {
            // The first run passes the summary log path wrapped in empty comma-separated entries.
            Run("," + SummaryLog + ",", null, null, "");
            // A second run in the same folder reads the logs again, not the pages of the first.
            Run(SummaryLog, null, null, "");

            foreach (string page in new[] { "Results.html", Path.Combine("Results", "Checkout.html") })
            {
                string html = File.ReadAllText(Path.Combine(_root, "TestCaseLogs", page));
                Assert.Contains("<body><div", html);
                Assert.Contains("<H2>Plan:Nightly</H2>", html);
                Assert.Contains("<H2>Result:Failed</H2>", html);
                // The header link names the summary page by its full path under the folder given
                // first, here the run folder, on both the summary page and the test case pages.
                Assert.Contains("<A HREF='" + Path.Combine(_root, "TestCaseLogs", "Results.html") + "'>", html);
                // Total is 8 + 1 + 1 = 10.
                Assert.Contains("<TR><TD>Skipped</TD><TD>1</TD></TR><TR><TD>Total</TD><TD>10</TD></TR>", html);
            }
            Assert.Contains("<td>Pay:failed</td>", File.ReadAllText(Path.Combine(_root, "TestCaseLogs", "Results", "Checkout.html")));
        }

        [Fact]
        public void PagesAreCopiedUnderTestCaseLogsOfTheCopyFolder()
        {
            string share = _root + "-share";
            // The extra log, whose name contains spaces, must also get its page copied.
            File.Copy(Path.Combine(_root, "TestCaseLogs", "Results", "Checkout.xml"), Path.Combine(_root, "TestCaseLogs", "Results", "Test Name 1.xml"));

            Run(SummaryLog, share, null, "");

            Assert.True(File.Exists(Path.Combine(share, "TestCaseLogs", "Results.html")));
            Assert.True(File.Exists(Path.Combine(share, "TestCaseLogs", "Results", "Checkout.html")));
            Assert.True(File.Exists(Path.Combine(share, "TestCaseLogs", "Results", "Test Name 1.html")));
            // In the copy, the header link points into the copy folder, not the run folder.
            Assert.Contains("<A HREF='" + Path.Combine(share, "TestCaseLogs", "Results.html") + "'>", File.ReadAllText(Path.Combine(share, "TestCaseLogs", "Results.html")));
        }

        [Fact]
        public void TheSummaryPageIsMailedToEachRecipient()
        {
            // The listener is started before Run, so the library's connection waits in the queue
            // until Receive accepts it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 2526);
            listener.Start();
            try
            {
                Task<List<string>> received = Task.Run(() => Receive(listener));
                // The recipient string mixes semicolons, commas, spaces and empty entries. Only
                // the two addresses come through, followed by the current user at the same domain
                // because emailCurrentUser is true.
                Run(SummaryLog, null, "a@mail.example; ,b@mail.example;;", "B42");
                Assert.True(received.Wait(30000), "no message arrived");
                List<string> message = received.Result;

                Assert.Equal(new[] { "a@mail.example", "b@mail.example", Environment.UserName + "@mail.example" }, Recipients(message));
                // The subject reads passed/failed/skipped/total, then the machine name, then "for"
                // and the build.
                Assert.Contains("Subject: Nightly Failed (8/1/1/10) on " + Environment.MachineName + " for B42", message);
                string[] page = File.ReadAllText(Path.ChangeExtension(SummaryLog, ".html")).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // The body starts after the first empty line, which ends the headers, and must
                // match the summary page line by line.
                Assert.Equal(page, message.SkipWhile(line => line != "").Skip(1).Take(page.Length));

                received = Task.Run(() => Receive(listener));
                // With a blank build and emailCurrentUser false, only the one address is mailed.
                // The subject line ends right after the machine name and a single space.
                Run(SummaryLog, null, "a@mail.example", " ", false);
                Assert.True(received.Wait(30000), "no message arrived");
                message = received.Result;

                Assert.Equal(new[] { "a@mail.example" }, Recipients(message));
                Assert.Contains("Subject: Nightly Failed (8/1/1/10) on " + Environment.MachineName + " ", message);
            }
            finally
            {
                listener.Stop();
            }
        }

        static IEnumerable<string> Recipients(List<string> message)
        {
            // Substring(9) removes the nine characters of "RCPT TO:<", and TrimEnd removes the
            // closing '>'.
            return message.Where(line => line.StartsWith("RCPT TO:<")).Select(line => line.Substring(9).TrimEnd('>'));
        }

        /// <summary>
        /// A minimal SMTP receiver: answers one client and returns the lines it sent.
        /// </summary>
        static List<string> Receive(TcpListener listener)
        {
            List<string> lines = new List<string>();
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream);
                // AutoFlush sends each reply at once, and SMTP requires CRLF line endings.
                StreamWriter writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 ready");
                bool inData = false;
                string line;
                // The loop ends on QUIT or a closed stream, and the QUIT line is not recorded.
                while ((line = reader.ReadLine()) != null && !line.StartsWith("QUIT"))
                {
                    lines.Add(line);
                    // Between DATA and the lone "." the client sends the message, and those lines
                    // get no reply.
                    if (inData && line != ".")
                    {
                        continue;
                    }
                    // DATA gets 354; every other command, including the closing ".", gets 250.
                    writer.WriteLine(line.StartsWith("DATA") ? "354 go on" : "250 ok");
                    inData = line.StartsWith("DATA");
                }
                writer.WriteLine("221 bye");
            }
            return lines;
        }
    }
}
