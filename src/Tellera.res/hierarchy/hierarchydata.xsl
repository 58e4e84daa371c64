<?xml version="1.0" encoding="utf-8"?>
<!-- Says what yields an item's data, from the hierarchy: SQL in <sql> elements, or literal XML
     whose children are taken as they are. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:param name="nodetype"/>
	<xsl:param name="nodedata"/>
	<xsl:param name="context"/>
	<!-- When given, only the children of this type are listed -->
	<xsl:param name="hijacker"/>

	<xsl:template match="/">
		<xsl:variable name="node" select="hierarchy/*[@type=$nodetype]"/>
		<xsl:variable name="id">
			<xsl:call-template name="quote"><xsl:with-param name="text" select="$nodedata"/></xsl:call-template>
		</xsl:variable>
		<data>
			<xsl:choose>
				<xsl:when test="$context='new'">
					<xml>
						<xsl:element name="{$nodetype}">
							<xsl:attribute name="name">New <xsl:value-of select="$node/@name"/></xsl:attribute>
						</xsl:element>
					</xml>
				</xsl:when>
				<xsl:when test="$context='children'">
					<xsl:for-each select="$node/child[$hijacker='' or @type=$hijacker]">
						<xsl:variable name="type" select="@type"/>
						<xsl:variable name="child" select="/hierarchy/*[@type=$type]"/>
						<sql>select id, name from [<xsl:value-of select="$child/@table | $child[not(@table)]/@type"/>] as [<xsl:value-of select="$type"/>] where [<xsl:value-of select="@parent"/>_id]='<xsl:value-of select="$id"/>' order by name for xml auto</sql>
					</xsl:for-each>
				</xsl:when>
				<xsl:otherwise>
					<sql>select * from [<xsl:value-of select="$node/@table | $node[not(@table)]/@type"/>] as [<xsl:value-of select="$nodetype"/>] where id='<xsl:value-of select="$id"/>' for xml auto</sql>
				</xsl:otherwise>
			</xsl:choose>
		</data>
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
