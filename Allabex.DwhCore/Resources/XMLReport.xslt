<?xml version="1.0" encoding="utf-8"?>
<!-- HTMLReport's last pass: one HTML table; each Description row with an XMLColumn gives a column title,
     each Data row a table row of its cells in order. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html"/>
  <xsl:template match="/root">
    <TABLE CLASS="GRID">
      <TR CLASS="TITLE"><xsl:for-each select="Description/row[XMLColumn != '']"><TH><xsl:value-of select="XMLColumn"/></TH></xsl:for-each></TR>
      <xsl:for-each select="Data/row">
        <TR><xsl:for-each select="*"><TD CLASS="CELL"><xsl:value-of select="."/></TD></xsl:for-each></TR>
      </xsl:for-each>
    </TABLE>
  </xsl:template>
</xsl:stylesheet>
