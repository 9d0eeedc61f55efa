<?xml version="1.0" encoding="utf-8"?>
<!--
	Verification of the mapped bank statements: keeps only the BankStatement elements that have
	rows of the house bank account AccountNumber, with only those rows, and sets BankAccountKey
	and BankStatementFileHash of each kept statement.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" encoding="utf-8"/>

	<xsl:param name="AccountNumber"/>
	<xsl:param name="BankAccountKey"/>
	<xsl:param name="BankStatementFileHash"/>

	<xsl:template match="/*">
		<xsl:copy>
			<xsl:copy-of select="@*"/>
			<xsl:apply-templates select="BankStatement[BankStatementRows/BankStatementRow/AccountNumber = $AccountNumber]"/>
		</xsl:copy>
	</xsl:template>

	<xsl:template match="BankStatement">
		<xsl:copy>
			<xsl:copy-of select="@*"/>
			<xsl:apply-templates select="*[not(self::BankAccountKey or self::BankStatementFileHash)]"/>
			<BankAccountKey><xsl:value-of select="$BankAccountKey"/></BankAccountKey>
			<BankStatementFileHash><xsl:value-of select="$BankStatementFileHash"/></BankStatementFileHash>
		</xsl:copy>
	</xsl:template>

	<xsl:template match="BankStatementRows">
		<xsl:copy>
			<xsl:copy-of select="@*"/>
			<xsl:copy-of select="BankStatementRow[AccountNumber = $AccountNumber]"/>
		</xsl:copy>
	</xsl:template>

	<xsl:template match="*">
		<xsl:copy-of select="."/>
	</xsl:template>
</xsl:stylesheet>
