namespace XmlForDB
{
    /// <summary>
    /// The counts of a test plan run, filled by the test framework that loads the library.
    /// </summary>
    public class HtmlLogData
    {
        public string testPlanName { get; set; }
        public string result { get; set; }
        public string reportingMetaBuild { get; set; }
        public string sendMailTo { get; set; }
        public int passed { get; set; }
        public int failed { get; set; }
        public int skipped { get; set; }
    }
}
