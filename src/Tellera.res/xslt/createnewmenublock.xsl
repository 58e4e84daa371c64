<?xml version="1.0" encoding="utf-8"?>
<!-- The child types that can be created under the parent type given as context, with their
     button names. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:param name="context"/>

	<xsl:template match="/">
		<menu>
			<xsl:for-each select="hierarchy/node[@type=$context]/child[@create='true']">
				<xsl:variable name="type" select="@type"/>
				<xsl:variable name="node" select="/hierarchy/node[@type=$type]"/>
				<item type="{$type}" name="{$node/@button-name | $node[not(@button-name)]/@name}"/>
			</xsl:for-each>
		</menu>
	</xsl:template>
</xsl:stylesheet>
