<?xml version="1.0" encoding="utf-8"?>
<!--
  Stylesheet the IikoREST plug-in runs on each events reply: every event element of the reply becomes
  one child of the result root, copied whole, so the plug-in finds in it the fields it reads (terminal
  or targetTerminal as the key, waiter, user).
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
    <xsl:output method="xml" indent="no"/>
    <xsl:template match="/">
        <events>
            <xsl:copy-of select="//event"/>
        </events>
    </xsl:template>
</xsl:stylesheet>
