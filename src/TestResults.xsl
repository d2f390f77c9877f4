<?xml version="1.0" encoding="utf-8"?>
<!-- Renders any result XML: one table row per element that holds text, with its name and text. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="yes" />
  <xsl:template match="/">
    <html>
      <body>
        <table border="1">
          <xsl:for-each select="//*[text()[normalize-space()]]">
            <tr>
              <td><xsl:value-of select="name()" /></td>
              <td><xsl:value-of select="text()[normalize-space()]" /></td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
