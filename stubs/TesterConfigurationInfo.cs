// Stand-in for the test framework's tester configuration entry.
namespace QC.QTMInterface
{
    public class TesterConfigurationInfo
    {
        public string Value { get; set; }
    }
}
