/*
 * Turns test-run XML logs into HTML pages with an XSLT style sheet, optionally copies them under a
 * copy root, and optionally mails one page as the message body. CopyAndEmailTestPlanResults drives
 * it: the log list comes from the EMAIL_FILE global, plus any XML files in folders named after
 * those logs. Each log is transformed, given a header with the counts and a link to the summary
 * page, written next to its source, and copied if asked. The last path collected becomes the email
 * body, so the summary log must be the last configured entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Xml.Xsl;
using System.IO;
using QC.QTMInterface;
using System.Net.Mail;
using System.Xml;

namespace XmlForDB
{
    /// <summary>
    /// Holds only the settings the constructor sets; each call reads the log files, the style sheet
    /// and the global settings again, so nothing carries over between calls.
    /// </summary>
    public class HTMLEmailResults
    {
        private string _styleSheetPath;
        private string _logCopyPath;
        private string _emailTo, _xmlFilePath;
        /// <summary>
        /// _sendEmail gates the mail step; _copyLogs chooses between returning the local pages and
        /// copying them under _logCopyPath.
        /// </summary>
        private bool _emailCurrentUser = true, _sendEmail, _copyLogs;

        /// <summary>
        /// sendEmail and copyLogs default to false, so unless the caller asks, pages are only
        /// written locally and no mail is sent.
        /// </summary>
        public HTMLEmailResults(string logCopyPath, string xmlFilePath, string styleSheetPath, string emailTo, bool emailCurrentUser, bool sendEmail = false, bool copyLogs = false)
        {
            this._emailTo = emailTo;
            this._logCopyPath = logCopyPath;
            this._xmlFilePath = xmlFilePath;
            this._styleSheetPath = styleSheetPath;
            this._sendEmail = sendEmail;
            this._copyLogs = copyLogs;
            this._emailCurrentUser = emailCurrentUser;
        }

        public void CopyAndEmailTestPlanResults(HtmlLogData logData)
        {
            List<string> destinationPaths = CopyLogsToFileShareAndGetDestinationPaths(logData);

            // An empty list means there was no non-blank log entry, or, when copying, that every
            // target path contained "Test Name"; either way no mail goes out.
            if (destinationPaths.Count > 0 && this._sendEmail)
            {
                SendLogEmail(destinationPaths, logData);
            }
        }

        private void SendLogEmail(List<string> logDestinationPaths, HtmlLogData logData)
        {
            try
            {
                #region Email settings
                string emailHost = "smtp.mail.example";
                string fromEmail = "testresults@mail.example";
                // The body is the whole content of the last path returned, normally the summary
                // page because it is processed last.
                string bodyText = GenerateLogEmailHTMLBody(logDestinationPaths, logData);
                MailMessage message = new MailMessage();
                message.From = new MailAddress(fromEmail);

                // sendMailTo must not be null; "a@x; b@x," splits into "a@x" and " b@x", which are
                // trimmed before being added, and whitespace-only entries are skipped below.
                string[] emails = logData.sendMailTo.Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string email in emails)
                {
                    if (!string.IsNullOrWhiteSpace(email.Trim()))
                    {
                        message.To.Add(email.Trim());
                    }
                }
                #endregion
                if (this._emailCurrentUser)
                {
                    string loggedUser = WindowsIdentity.GetCurrent().Name;
                    loggedUser = loggedUser.Substring(loggedUser.IndexOf(@"\") + 1, loggedUser.Length - (loggedUser.IndexOf(@"\") + 1));
                    string userMail = loggedUser + "@mail.example";
                    message.To.Add(userMail);
                }

                message.Subject = GetMessageSubject(logData);
                message.Body = bodyText;
                message.IsBodyHtml = true;

                // The server comes from the loading program's system.net/mailSettings/smtp/network
                // setting; emailHost is used when none is configured.
                using (SmtpClient client = new SmtpClient())
                using (message)
                {
                    if (string.IsNullOrEmpty(client.Host)) client.Host = emailHost;
                    client.Send(message);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private string GetMessageSubject(HtmlLogData logData)
        {
            // Counts appear as passed/failed/skipped/total, e.g. "Plan Pass (5/1/2/8) on HOST for
            // B1"; with no build the subject ends in a trailing space.
            return string.Format("{0} {1} ({2}/{3}/{4}/{5}) on {6} {7}",
                 logData.testPlanName, logData.result, logData.passed, logData.failed, logData.skipped, logData.passed + logData.skipped + logData.failed, Environment.MachineName,
                (string.IsNullOrWhiteSpace(logData.reportingMetaBuild) ? "" : "for " + logData.reportingMetaBuild));
        }

        private string GenerateLogEmailHTMLBody(List<string> logDestinationPaths, HtmlLogData logData)
        {
            // When copying, this reads the copied page under the copy root, not the local one.
            using (StreamReader sr = new StreamReader(logDestinationPaths.Last()))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Returns an empty string unless the argument is a Hashtable with a "TestPlanName" key;
        /// that value must be a TesterConfigurationInfo, or the cast throws InvalidCastException.
        /// </summary>
        private static String GetTestPlanNameFromTesterConfig(Object TesterConfiguration)
        {
            string testPlanName = string.Empty;
            if (TesterConfiguration is System.Collections.Hashtable)
            {
                if (((System.Collections.Hashtable)TesterConfiguration).ContainsKey("TestPlanName"))
                {
                    testPlanName = ((TesterConfigurationInfo)((System.Collections.Hashtable)TesterConfiguration)["TestPlanName"]).Value;
                }
            }
            return testPlanName;
        }

        private List<string> CopyLogsToFileShareAndGetDestinationPaths(HtmlLogData logData)
        {
            List<string> destinationPaths = new List<string>();

            #region Convert XML to suitable HTML and copy result files 
            /* Multiple Files in config file: e.g. "C:\#TestResults1.xml,C:\#TestResults2.xml" etc. 
             * Last file MUST be Summary + Test Case Log File
             */
            String[] logFiles = GetLogFileNamesIncludingTestCases();

            // The summary log is the last entry that is not blank, so a trailing ',' is ignored.
            String summaryFile = logFiles.LastOrDefault(logFile => !string.IsNullOrWhiteSpace(logFile));
            // Generated test case logs come first and configured entries after them, so the
            // summary page is written and added last.
            foreach (string logFile in logFiles)
            {
                if (!string.IsNullOrWhiteSpace(logFile))
                {
                    String remoteFileName = this._copyLogs ? GetRemoteFileName(logFile) : logFile;
                    // Every ".xml" in the path becomes ".html", so the copy target names the page,
                    // not the XML.
                    remoteFileName = remoteFileName.Replace(".xml", ".html");
                    // This runs even when not copying, so the summary path must contain
                    // "TestCaseLogs" in both modes, and the header link always points into the
                    // copy root.
                    String remoteSummaryFileName = GetRemoteFileName(summaryFile);
                    // Test Case Logs are copied in the order listed in the config  
                    //     The last one MUST always be the simple summary log with result Totals as it contains result information file summary.
                    String destinationPath = CreateHTMLFileFromXMLUsingStyleSheet(logFile, logData, remoteSummaryFileName);
                    // Without copying, the local page path is returned; with copying, the local
                    // page is still written and stays next to its source.
                    if (!this._copyLogs)
                    {
                        destinationPaths.Add(destinationPath);
                    }
                    else
                    {
                        File.Copy(destinationPath, remoteFileName, true);
                        // Pages whose target path contains "Test Name" are copied but never
                        // listed, so they can't become the email body.
                        if (!remoteFileName.Contains("Test Name"))
                        {
                            destinationPaths.Add(remoteFileName);

                        }
                    }
                }
            }
            #endregion

            return destinationPaths;
        }

        private string GetRemoteFileName(string logFileName)
        {
            string remoteFileName = logFileName.Replace(_xmlFilePath, "").TrimStart('\\');
            // "C:\Run\TestCaseLogs\A\x.xml" with root "D:\Copies" gives
            // "D:\Copies\TestCaseLogs\A\x.xml"; a path without "TestCaseLogs" makes IndexOf return
            // -1 and Substring throw ArgumentOutOfRangeException.
            int startOfUncPath = logFileName.IndexOf("TestCaseLogs");
            remoteFileName = logFileName.Substring(startOfUncPath, logFileName.Length - startOfUncPath).Trim('*');
            // When copying, the target subfolder under the copy root is created here, so File.Copy
            // can write the page later without failing on a missing folder.
            string testCaseLogPathOut = Path.Combine(_logCopyPath, Path.GetDirectoryName(remoteFileName));
            if (this._copyLogs && !Directory.Exists(testCaseLogPathOut))
            {
                Directory.CreateDirectory(testCaseLogPathOut);
            }
            string remoteCopyPath = Path.Combine(_logCopyPath, remoteFileName);
            return remoteCopyPath;
        }

        private string GetHeaderText(string remoteSummaryFileName, HtmlLogData logData)
        {
            // The left block shows plan, result and a link whose text and target are both the
            // summary page path; a null plan name shows as blank.
            string HeaderText = string.Format("<div style=\"float:left; margin-right:8px;\"> \r\n            <H1>Test Complete</H1>\r\n            <H2>Plan:{0}</H2>\r\n            <H2>Result:{1}</H2>\r\n            <H2><A HREF='{2}'>{2}</A></H2>\r\n            </DIV>", (logData.testPlanName ?? ""), logData.result, remoteSummaryFileName);
            HeaderText += "<div style=\"float:right; margin-right:20px;\">";

            // The right-hand table lists the three counts, and Total is their sum, matching the
            // subject line.
            HeaderText += @"<TABLE border=""1"" cellspacing=""1"" cellpadding=""1"" style=""border-collapse:collapse;font-family:Verdana;font-size:12pt"" width=""25%"">";
            HeaderText += @"<TR><TD>Passed</TD><TD>" + logData.passed + @"</TD></TR>";
            HeaderText += @"<TR><TD>Failed</TD><TD>" + logData.failed + @"</TD></TR>";
            HeaderText += @"<TR><TD>Skipped</TD><TD>" + logData.skipped + @"</TD></TR>";
            HeaderText += @"<TR><TD>Total</TD><TD>" + (logData.passed + logData.failed + logData.skipped) + @"</TD></TR>";
            HeaderText += @"</TABLE>";

            HeaderText += "</DIV>";
            return HeaderText;
        }

        private string CreateHTMLFileFromXMLUsingStyleSheet(string inputFileName, HtmlLogData logData, string remoteSummaryFileName)
        {
            // The page goes beside its input with the extension swapped, and StreamWriter
            // overwrites any earlier page of that name.
            string outFileName = inputFileName.Replace(".xml", ".html");
            remoteSummaryFileName = remoteSummaryFileName.Replace(".xml", ".html");

            #region Output HTML File creation
            using (System.IO.StreamReader sr = new StreamReader(inputFileName))
            {
                // The style sheet is read from disk and compiled again for every log file.
                String outputHtml = TransformXMLToHTML(sr.ReadToEnd(), GetStyleSheetText());
                string headerText = GetHeaderText(remoteSummaryFileName, logData);
                // The header goes in only after an exact lowercase "<body>"; a body tag with
                // attributes or other casing gets no header.
                outputHtml = outputHtml.Replace("<body>", "<body>" + headerText);
                using (StreamWriter sw = new StreamWriter(outFileName))
                {
                    sw.Write(outputHtml);
                }
            }
            #endregion
            return outFileName;
        }

        private string GetStyleSheetText()
        {
            using (StreamReader sr = new StreamReader(this._styleSheetPath))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Transform an incoming xml file into a html document using a supplied xsl template.
        /// </summary>
        /// <param name="inputXml">The incoming xml document.</param>
        /// <returns>A html formated version of the xml document.</returns>
        /// <param name="xsltString">The xsl template text.</param>
        public static string TransformXMLToHTML(string inputXml, string xsltString)
        {
            XslCompiledTransform transform = new XslCompiledTransform();
            using (XmlReader reader = XmlReader.Create(new StringReader(xsltString)))
            {
                transform.Load(reader);
            }
            StringWriter results = new StringWriter();
            using (XmlReader reader = XmlReader.Create(new StringReader(inputXml)))
            {
                transform.Transform(reader, null, results);
            }

            string resultString = results.ToString();
            // "__" is replaced first, then "_ _", so "Step__1_ _Pass" becomes "Step:1 | Pass".
            resultString = resultString.Replace("__", ":");
            resultString = resultString.Replace("_ _", " | ");

            StringBuilder resultStringBuilder = new StringBuilder(resultString);

            int startOfTdIndex = 0;
            // Each pass searches from one past the previous "<td>", and "<td>a\r\nb</td>" becomes
            // "<td>a<br>b</td>". Only exact "<td>" tags match, and each needs a later "</td>", or
            // the length goes negative and Replace throws ArgumentOutOfRangeException.
            while (startOfTdIndex > -1)
            {
                startOfTdIndex = resultStringBuilder.ToString().IndexOf("<td>", startOfTdIndex + 1);
                if (startOfTdIndex == -1) break;
                int startOfEndTagIndex = resultStringBuilder.ToString().IndexOf("</td>", startOfTdIndex);
                int lengthOfMessage = startOfEndTagIndex - startOfTdIndex;
                // Only line breaks between a "<td>" and the next "</td>" become "<br>"; line
                // breaks elsewhere in the page stay as they are. The XSLT output writes line
                // breaks as Environment.NewLine.
                resultStringBuilder.Replace(Environment.NewLine, "<br>", startOfTdIndex, lengthOfMessage);
            }
            return resultStringBuilder.ToString();
        }

        private static string[] GetLogFileNames()
        {
            // EMAIL_FILE must hold a string, split on commas only; entries are not trimmed, so a
            // space after a comma stays in the path, and blank entries are left for callers to
            // skip.
            string emailFile = (string)GlobalInformation.GetGlobalVariable("EMAIL_FILE");
            return emailFile.Split(new char[] { ',' });
        }

        private static string[] GetLogFileNamesIncludingTestCases()
        {
            string[] logFileNames = GetLogFileNames();
            List<string> returnValues = new List<string>();

            foreach (string logFile in logFileNames)
            {
                if (!string.IsNullOrWhiteSpace(logFile))
                {
                    // Generated test case logs are the XML files in a folder named like the XML file
                    // without ".xml", for example "C:\Run\Results.xml" gives "C:\Run\Results";
                    // pages an earlier run wrote there are not read.
                    DirectoryInfo generatedFilesDirectory = new DirectoryInfo(logFile.Replace(".xml", ""));
                    if (generatedFilesDirectory.Exists)
                    {
                        returnValues.AddRange(generatedFilesDirectory.GetFiles("*.xml").Select(file => file.FullName));
                        // GetFullPath is applied again to every path collected so far, including
                        // those from earlier folders.
                        for (int i = 0; i < returnValues.Count; i++)
                        {
                            returnValues[i] = System.IO.Path.GetFullPath(returnValues[i]);
                        }
                    }
                }
            }

            // Configured entries, blanks included, go after all generated files, so the last
            // configured log stays last.
            returnValues.AddRange(logFileNames);
            return returnValues.ToArray();
        }
    }

}
