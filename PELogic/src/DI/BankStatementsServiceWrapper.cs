/*
 * Adds every BankStatement element of an XML document to the company through the DI bank
 * statements service, inside one transaction. The caller passes a progress step and a company at
 * construction. AddBankStatements gives each statement a fresh GUID, turns its XML into a service
 * data object and adds it, then raises BankStatementAdded. On any failure it raises Error with the
 * last statement number seen, rolls back the whole transaction and throws a plain
 * OperationFailedException.
 */
using System;
using System.Xml;
using SAPbobsCOM;

namespace PELogic.DI
{
	public class BankStatementsServiceWrapper
	{
		#region Event Declaration

		/// <summary>
		/// iStep is passed back unchanged, so a listener can advance its progress by the same
		/// amount for each statement.
		/// </summary>
		public delegate void BankStatementAddedHandler(string strStatementNo, int iRows, int iStep);
		public event BankStatementAddedHandler BankStatementAdded;
		public event ErrorHandler Error;

		#endregion

		#region Member Variables

		private int iStep;
		private SAPbobsCOM.Company SBOCompany;
		private CompanyService oCompanySrv = null;
		private BankStatementsService oBSSrv = null;

		#endregion

		#region Constructor
		
		public BankStatementsServiceWrapper(int iProgressStep,SAPbobsCOM.Company sboCompany)
		{
			iStep = iProgressStep;
			SBOCompany = sboCompany;
		}
		
		#endregion

		#region Public Methods
		
		public void AddBankStatements(XmlDocument xmlBSs)
		{
			// Declared outside the try so the catch can name a statement. If the failing statement
			// has no StatementNumber, it still holds the previous statement's number.
			string strLastStatementNo = string.Empty;
			try
			{
				XmlNodeList bsNodes = xmlBSs.DocumentElement.SelectNodes("BankStatement");
				System.Collections.IEnumerator ie = bsNodes.GetEnumerator();

				oCompanySrv = SBOCompany.GetCompanyService();
				oBSSrv = oCompanySrv.GetBusinessService(ServiceTypes.BankStatementsService) as BankStatementsService;

				// All additions share this transaction, so a failure on the third statement also
				// undoes the first two.
				SBOCompany.StartTransaction();

				while (ie.MoveNext())
				{
					XmlNode node = ie.Current as XmlNode;

					string strStatementNo = string.Empty;
					XmlNode statementNoNode = node.SelectSingleNode("StatementNumber");
					if (statementNoNode != null)
					{
						strStatementNo = statementNoNode.InnerText.Trim();
						strLastStatementNo = strStatementNo;
					}

					int rows = node.SelectNodes("BankStatementRows/BankStatementRow").Count;
					
					XmlNode bsGUIDNode = node.SelectSingleNode("BankStatementGUID");
					if (bsGUIDNode == null)
					{
						// A missing GUID element is created so every statement sent to the service
						// carries one; an existing value is overwritten.
						bsGUIDNode = node.OwnerDocument.CreateElement("BankStatementGUID");
						node.AppendChild(bsGUIDNode);
					}
					// Removing the hyphens from the default GUID text leaves 32 uppercase hex
					// characters.
					string strBSGUID = System.Guid.NewGuid().ToString().ToUpper();
					strBSGUID = strBSGUID.Replace("-", "");
					bsGUIDNode.InnerText = strBSGUID;

					SAPbobsCOM.BankStatement oBS =
						oBSSrv.GetDataInterfaceFromXMLString(node.OuterXml) as SAPbobsCOM.BankStatement;

					oBSSrv.AddBankStatement(oBS);
					oBS = null;

					OnBankStatementAdded(strStatementNo, rows);
				}

				SBOCompany.EndTransaction(BoWfTransOpt.wf_Commit);
				oBSSrv = null;
				oCompanySrv = null;
			}
			catch (Exception e)
			{
				OnError(new DIOperationException(strLastStatementNo, e));
				SBOCompany.EndTransaction(BoWfTransOpt.wf_RollBack);
				oBSSrv = null;
				oCompanySrv = null;
				// The original exception has already gone out through Error, so this one carries
				// only the generic failure status.
				throw new OperationFailedException();
			}
		}
		

		#endregion

		#region Event Firing
		
		private void OnBankStatementAdded(string strStatementNo, int iRows)
		{
			if(BankStatementAdded != null)
			{
				BankStatementAdded(strStatementNo, iRows, iStep);
			}
		}

		private void OnError(Exception e)
		{
			if(Error != null)
			{
				Error(e);
			}
		}
		#endregion
	}
}
