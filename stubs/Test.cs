// Stand-in for the test framework's result schema class Test.
namespace QC.QTMXmlSchema
{
    public class Test
    {
    }
}
