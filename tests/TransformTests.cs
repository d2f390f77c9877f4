/*
 * Runs TransformXMLToHTML with the TestResults.xsl stylesheet on a small plan. It checks that "__"
 * shows as ":", "_ _" shows as " | ", a newline inside a cell shows as <br>, and each row opens
 * with a platform newline.
 */
using System;
using System.IO;
using Xunit;

namespace XmlForDB.Tests
{
    public class TransformTests
    {
        [Fact]
        public void TransformShowsUnderscoresAndLineBreaksInsideCells()
        {
            string xslt = File.ReadAllText("TestResults.xsl");
            string xml = "<Plan><Step>Login__ok</Step><Step>User_ _Admin</Step><Message>line 1\nline 2</Message></Plan>";

            string html = HTMLEmailResults.TransformXMLToHTML(xml, xslt);

            Assert.Contains("<td>Login:ok</td>", html);
            Assert.Contains("<td>User | Admin</td>", html);
            Assert.Contains("<td>line 1<br>line 2</td>", html);
            Assert.Contains("<tr>" + Environment.NewLine, html);
        }
    }
}
