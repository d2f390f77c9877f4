using System.IO;
using Xunit;

namespace XmlForDB.Tests
{
    public class TransformTests
    {
        [Fact]
        public void TransformShowsDoubleUnderscoresAsColonAndSpacedOnesAsBar()
        {
            string xslt = File.ReadAllText("TestResults.xsl");
            string xml = "<Plan><Step>Login__ok</Step><Step>User_ _Admin</Step></Plan>";

            string html = HTMLEmailResults.TransformXMLToHTML(xml, xslt);

            Assert.Contains("<td>Login:ok</td>", html);
            Assert.Contains("<td>User | Admin</td>", html);
        }
    }
}
