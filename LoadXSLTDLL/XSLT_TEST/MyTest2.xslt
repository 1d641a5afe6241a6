<?xml version="1.0"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:msxsl="urn:schemas-microsoft-com:xslt" xmlns:user="urn:discount" exclude-result-prefixes="msxsl user">
  <msxsl:script language="C#" implements-prefix="user">
    public double discount(double price) { return Math.Round(price * 0.9, 2); }
  </msxsl:script>
  <xsl:template match="/bookstore">
    <html><body><table>
      <tr><th>Title</th><th>Price</th></tr>
      <xsl:for-each select="book">
        <tr><td><xsl:value-of select="title"/></td><td><xsl:value-of select="user:discount(price)"/></td></tr>
      </xsl:for-each>
    </table></body></html>
  </xsl:template>
</xsl:stylesheet>
