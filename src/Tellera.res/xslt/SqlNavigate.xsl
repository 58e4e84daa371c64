<?xml version="1.0" encoding="utf-8"?>
<!-- Records the items that users navigate to: an insert into [navigation] for each
     <navigate user="" type="" id=""/> element. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" omit-xml-declaration="yes"/>

	<xsl:template match="/">
		<sql>
			<xsl:for-each select="//navigate">
				<xsl:text>insert into [navigation] ([user], type, id) values ('</xsl:text>
				<xsl:call-template name="quote"><xsl:with-param name="text" select="@user"/></xsl:call-template>
				<xsl:text>', '</xsl:text>
				<xsl:call-template name="quote"><xsl:with-param name="text" select="@type"/></xsl:call-template>
				<xsl:text>', '</xsl:text>
				<xsl:call-template name="quote"><xsl:with-param name="text" select="@id"/></xsl:call-template>
				<xsl:text>');</xsl:text>
			</xsl:for-each>
		</sql>
	</xsl:template>

	<!-- Doubles the quotes in a value put into a SQL string -->
	<xsl:template name="quote">
		<xsl:param name="text"/>
		<xsl:choose>
			<xsl:when test="contains($text, &quot;'&quot;)">
				<xsl:value-of select="substring-before($text, &quot;'&quot;)"/>
				<xsl:text>''</xsl:text>
				<xsl:call-template name="quote"><xsl:with-param name="text" select="substring-after($text, &quot;'&quot;)"/></xsl:call-template>
			</xsl:when>
			<xsl:otherwise><xsl:value-of select="$text"/></xsl:otherwise>
		</xsl:choose>
	</xsl:template>
</xsl:stylesheet>
