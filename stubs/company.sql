-- Stand-in for the ERP's company database (SQLite): the tables that the add-on's SQL and the
-- data API stand-in use, then the sample company.
-- Create it with: sqlite3 company.db < stubs/company.sql

-- House bank accounts
CREATE TABLE DSC1 (AbsEntry INTEGER PRIMARY KEY, Country TEXT, BankCode TEXT, Account TEXT, FilePlug TEXT, ImpStmt TEXT);
-- File formats; FileContnt holds the format file
CREATE TABLE OFRM (Name TEXT, FrmatType TEXT, FileContnt BLOB);
-- Company settings
CREATE TABLE OADM (MainCurncy TEXT);
-- Bank statements; StatementXml holds the statement as it was added
CREATE TABLE OBNH (AbsEntry INTEGER PRIMARY KEY AUTOINCREMENT, ActKey INTEGER, FileCRC TEXT, StatementNumber TEXT, StatementXml TEXT);

-- Sample company
INSERT INTO OADM (MainCurncy) VALUES ('PLN');
INSERT INTO DSC1 (AbsEntry, Country, BankCode, Account, FilePlug, ImpStmt)
VALUES (1, 'PL', '10500000', 'PL12105000001234567890123456', 'PL_MT940', 'Y');
INSERT INTO OFRM (Name, FrmatType, FileContnt) VALUES ('PL_MT940', 'I', CAST('<?xml version="1.0" encoding="utf-8"?>
<Format>
  <RuleProject><Root><Encoding>1250</Encoding></Root></RuleProject>
  <ConversionRule>
    <File>
      <Statement Alias="Statement" Regex="^:20:(?''StatementNumber''[^\r\n]*)\r?\n:25:(?''Account''[^\r\n]*)\r?\n:60F:(?''OpeningSign''[CD])(?''StatementDate''\d{6})(?''Currency''[A-Z]{3})(?''OpeningBalance''[\d,]+)[\s\S]*?^:62F:(?''ClosingSign''[CD])\d{6}[A-Z]{3}(?''ClosingBalance''[\d,]+)">
        <Row Alias="Transaction" Regex="^:61:(?''ValueDate''\d{6})(?''Sign''[CD])(?''Amount''[\d,]+)//(?''AccountNumber''[^\r\n]*)\r?\n:86:(?''Memo''[^\r\n]*)"/>
      </Statement>
    </File>
  </ConversionRule>
  <MappingRule>
    <xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
      <xsl:param name="CompanyCurrency"/>
      <xsl:template name="Date">
        <xsl:param name="YYMMDD"/>
        <xsl:value-of select="concat(''20'', substring($YYMMDD, 1, 2), ''-'', substring($YYMMDD, 3, 2), ''-'', substring($YYMMDD, 5, 2))"/>
      </xsl:template>
      <xsl:template match="/File">
        <BankStatements>
          <xsl:for-each select="Statement">
            <BankStatement>
              <StatementNumber><xsl:value-of select="StatementNumber"/></StatementNumber>
              <StatementDate><xsl:call-template name="Date"><xsl:with-param name="YYMMDD" select="StatementDate"/></xsl:call-template></StatementDate>
              <Currency>
                <xsl:value-of select="Currency"/>
                <xsl:if test="not(Currency)"><xsl:value-of select="$CompanyCurrency"/></xsl:if>
              </Currency>
              <StartingBalance><xsl:if test="OpeningSign = ''D''">-</xsl:if><xsl:value-of select="translate(OpeningBalance, '','', ''.'')"/></StartingBalance>
              <EndingBalance><xsl:if test="ClosingSign = ''D''">-</xsl:if><xsl:value-of select="translate(ClosingBalance, '','', ''.'')"/></EndingBalance>
              <BankStatementRows>
                <xsl:for-each select="Row">
                  <BankStatementRow>
                    <AccountNumber><xsl:value-of select="AccountNumber"/></AccountNumber>
                    <DueDate><xsl:call-template name="Date"><xsl:with-param name="YYMMDD" select="ValueDate"/></xsl:call-template></DueDate>
                    <DebitAmount><xsl:if test="Sign = ''D''"><xsl:value-of select="translate(Amount, '','', ''.'')"/></xsl:if></DebitAmount>
                    <CreditAmount><xsl:if test="Sign = ''C''"><xsl:value-of select="translate(Amount, '','', ''.'')"/></xsl:if></CreditAmount>
                    <Memo><xsl:value-of select="Memo"/></Memo>
                  </BankStatementRow>
                </xsl:for-each>
              </BankStatementRows>
            </BankStatement>
          </xsl:for-each>
        </BankStatements>
      </xsl:template>
    </xsl:stylesheet>
  </MappingRule>
</Format>
' AS BLOB));
