using System;
using System.IO;
using QC.QTMInterface;
using XmlForDB;

namespace Example
{
    /// <summary>
    /// Does the loading test framework's part: puts the logs into EMAIL_FILE, fills HtmlLogData and
    /// starts HTMLEmailResults.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Arguments: EMAIL_FILE, copy folder ("-" for no copy), recipients ("-" for no email), plan,
        /// result, passed, failed, skipped and, optionally, build.
        /// </summary>
        static void Main(string[] args)
        {
            GlobalInformation.SetGlobalVariable("EMAIL_FILE", args[0]);
            HtmlLogData logData = new HtmlLogData
            {
                sendMailTo = args[2],
                testPlanName = args[3],
                result = args[4],
                passed = int.Parse(args[5]),
                failed = int.Parse(args[6]),
                skipped = int.Parse(args[7]),
                reportingMetaBuild = args.Length > 8 ? args[8] : ""
            };
            bool copyLogs = args[1] != "-", sendEmail = args[2] != "-";
            // Without copying, the pages' header links point under the current folder.
            string here = Environment.CurrentDirectory;
            string styleSheetPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestResults.xsl");
            HTMLEmailResults results = new HTMLEmailResults(copyLogs ? args[1] : here, here, styleSheetPath, args[2], true, sendEmail, copyLogs);
            results.CopyAndEmailTestPlanResults(logData);
        }
    }
}
