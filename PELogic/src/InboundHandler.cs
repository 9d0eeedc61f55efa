/*
 * Imports a bank statement file into the company. It reads the format definition (encoding,
 * conversion rule, mapping rule) and decodes the file text. RegexConvertor parses that text into
 * XML, the mapping stylesheet transforms it, and each statement's rows are checked against the
 * company account before an embedded verification stylesheet is applied. The surviving statements
 * are written through BankStatementsServiceWrapper. Start runs these steps in a fixed order, each
 * reading the fields the previous one filled, and reports through StatusUpdate, Progress, Error
 * and Complete; failures are turned into a Status and reported through Error instead of being
 * rethrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Reflection;
using SAPbobsCOM;

namespace PELogic
{
	public class InboundHandler
	{
		#region Delegates
		
		public delegate void StatusUpdateHandler(Status args);
		public delegate void ProcessCompleteHandler(XmlDocument xml);

		#endregion

		#region Fields

		private int iEncoding;
		private string strBankFile;
		private XmlDocument xmlCRule, xmlMRule;
		private InboundHandlerContext context;
		/// <summary>
		/// Starts at -1 so that a first report of 0 still passes the strictly increasing filter in
		/// OnProgress.
		/// </summary>
		private int iLastProgress = -1;
		private int iProgress;
		/// <summary>
		/// Percent weights of the six steps in Start order; they sum to 100.
		/// </summary>
		private int[] progressArray;
		/// <summary>
		/// Index into progressArray. Start increments it only after a step returns, so while
		/// parsing it points at the weight 50, and WriteViaDI reads the last weight, 32.
		/// </summary>
		private int iStep;
		private int iTotalBS, iSucceedBS, iIgnoredBS;
		/// <summary>
		/// Set once any statement has been added through DI; the Error handler uses it to decide
		/// whether to report a cancellation.
		/// </summary>
		private bool bBSAdded2DI = false;
		/// <summary>
		/// Holds the parsed, then mapped, then verified statement XML; each step replaces its
		/// content, and this document is what Complete receives.
		/// </summary>
		private XmlDocument xmlTemp;
		private SAPbobsCOM.Company sboCompany;
		#endregion

		#region Constructor
		
		public InboundHandler(InboundHandlerContext contxt)
		{
			context = contxt;
			progressArray = new int[] {2,3,50,10,3,32};
		}
		
		#endregion

		#region Events

		public event StatusUpdateHandler StatusUpdate;
		public event ProcessCompleteHandler Complete;
		public event StatusUpdateHandler Error;
		public event ProgressChangeHandler Progress;

		#endregion

		#region Properties

		public SAPbobsCOM.Company SBOCompany
		{
			get { return sboCompany; }
			set { sboCompany = value; }
		}

		#endregion

		#region Public Methods
		
		public void Start()
		{
			try
			{
				Initialize();
				
				// Running totals: 2 after Initialize, 5 after decoding, 55 after parsing, 65 after
				// mapping and 68 after post-processing; WriteViaDI then adds a share of 32 per
				// statement.
				iProgress += progressArray[iStep++];
				OnProgress(iProgress);

				DecodeBankFile();
				iProgress += progressArray[iStep++];
				OnProgress(iProgress);

				RegexConvert();
				iProgress += progressArray[iStep++];
				OnProgress(iProgress);

				XSLTMap();
				iProgress += progressArray[iStep++];
				OnProgress(iProgress);

				PostProcess();
				iProgress += progressArray[iStep++];
				OnProgress(iProgress);

				WriteViaDI();

				// Integer division in WriteViaDI can leave the total short. For example, 3
				// statements give 10 each and reach 98, which is raised to 100 here.
				if(iProgress < 100)
				{
					iProgress = 100;
					OnProgress(iProgress);
				}
				OnComplete(xmlTemp);
			}
			catch(PEException e)
			{
				OnStatusUpdate(e.Status);
				OnError(e.Status);
			}
			catch(System.Exception e)
			{
				OperationFailedException ofe = new OperationFailedException(e);
				OnStatusUpdate(ofe.Status);
				OnError(ofe.Status);
			}
			// Progress always ends at 100, even after a failure. On success it is already 100, and
			// OnProgress drops the repeat.
			OnProgress(100);
		}
		#endregion

		#region Private Methods

		private void Initialize()
		{
			xmlCRule = new XmlDocument();
			xmlMRule = new XmlDocument();
			try
			{
				XmlDocument doc = new XmlDocument();
				try 
				{
					// Inline format text is tried first; FormatPath is loaded only when that text
					// fails to parse with an XmlException.
					doc.LoadXml(context.FormatContent);
				}
				catch(XmlException)
				{
					doc.Load(context.FormatPath);
				}

				// Encoding is a number. A missing node or a non-numeric value ends in
				// InvalidRuleException through the catch below.
				iEncoding = int.Parse(doc.DocumentElement.SelectSingleNode("RuleProject/Root/Encoding").InnerText);
				// The InnerXml of each rule element must itself form one well-formed document.
				xmlCRule.LoadXml(doc.DocumentElement.SelectSingleNode("ConversionRule").InnerXml);
				xmlMRule.LoadXml(doc.DocumentElement.SelectSingleNode("MappingRule").InnerXml);
			}
			catch(Exception)
			{
				throw new InvalidRuleException(context.FormatName);
			}
		}

		private void DecodeBankFile()
		{
			StreamReader sr = null;
			try
			{
				Status status = new Status();
				status.Code = "101";
				status.Message = "Loading the bank statement file";
				OnStatusUpdate(status);

				System.Text.Encoding ec;
				// 70000 and 70002 map to little-endian UTF-16 and 70001 to big-endian UTF-16. Any
				// other value is passed to GetEncoding as a code page.
				if(iEncoding == 70000)
				{
					ec = new System.Text.UnicodeEncoding(false,false);
				}
				else if(iEncoding == 70001)
				{
					ec = new System.Text.UnicodeEncoding(true,false);
				}
				else if(iEncoding == 70002)
				{
					ec = new System.Text.UnicodeEncoding(false,false);
				}
				else // other Encoding
				{
					ec = System.Text.Encoding.GetEncoding(iEncoding);
				}
				
				// Byte order mark detection is off, so the chosen encoding is kept and a leading
				// mark is decoded as an ordinary character.
				sr = new StreamReader(context.FilePath,ec,false);
				
				//read and remove Preamble
				if(iEncoding >= 70000 && iEncoding <= 70002)
				{
					// For the three UTF-16 cases, the first decoded character is read and
					// discarded as the byte order mark.
					sr.Read(new char[1], 0, 1);
				}
				
				strBankFile = sr.ReadToEnd();
			}
			catch(Exception e)
			{
				throw e;
			}
			finally
			{
				// The reader is closed on both the success and the failure path.
				if(sr != null){sr.Close();}
			}
		}

		private void RegexConvert()
		{
			try
			{
				Status status = new Status();
				status.Code = "102";
				status.Message = "Parsing the bank statement file";
				OnStatusUpdate(status);

				// parse the bank file into an XmlDocument
				RegexConvertor regexConvert = new RegexConvertor();
				// RegexConvertor reports 0 to 100 for its own work; the handler below scales that
				// into the parsing share.
				regexConvert.ProgressChange += new ProgressChangeHandler(RegexConvertor_ProgressChange);
				xmlTemp = regexConvert.Parse(strBankFile,xmlCRule,context);
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		private void RegexConvertor_ProgressChange(int iPercentage)
		{
			// For example, with iProgress at 5 and parsing at 40%, this reports 5 + 40*50/100 =
			// 25.
			OnProgress(iProgress + (iPercentage*progressArray[iStep])/100);
		}

		private void XSLTMap()
		{
			try
			{
				Status status = new Status();
				status.Code = "103";
				status.Message = "Bank statement mapping is under process";
				OnStatusUpdate(status);
				
				XslTransform xslt = new XslTransform();
				xslt.Load(xmlMRule, null, null);
				
				XsltArgumentList xslParams = new XsltArgumentList();
				// Lets the mapping stylesheet read the company currency as the CompanyCurrency
				// parameter.
				xslParams.AddParam("CompanyCurrency", "",context.CompanyCurrency);

				MemoryStream ms = new MemoryStream();
				xslt.Transform(xmlTemp,xslParams,ms,null);
				// The stream must be rewound, or Load would start reading at its end.
				ms.Seek(0,SeekOrigin.Begin);
				xmlTemp.Load(ms);
			}
			catch(XsltException)
			{
				// Only stylesheet errors become a mapping rule error; other exceptions pass up
				// unchanged.
				throw new InvalidMRuleException(context.FormatName);
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		private void PostProcess()
		{
			try
			{
				Status status = new Status();
				//1. read number of bank statement(s) and rows
				System.Collections.IEnumerator ie = xmlTemp.DocumentElement.SelectNodes("BankStatement").GetEnumerator();
				status.Code = "104";
				status.Message = "{0} bank statement(s) including {1} bank statement row(s) were found in the file";
				status.Arguments.Add(xmlTemp.DocumentElement.SelectNodes("BankStatement").Count);
				// The "//" path counts BankStatementRow elements anywhere in the document, not
				// only under BankStatement.
				status.Arguments.Add(xmlTemp.DocumentElement.SelectNodes("//BankStatementRow").Count);
				OnStatusUpdate(status);

				if (!ie.MoveNext()) // check wether bankstatement node exists
				{
					throw new FileDismatchRuleException(); 
				}

				// Reset is needed because the emptiness check above already moved the enumerator
				// onto the first statement.
				ie.Reset();
				while (ie.MoveNext())
				{
					iTotalBS++;
					XmlNode node = ie.Current as XmlNode;

					string strStatementNo = string.Empty;
					XmlNode statementNoNode = node.SelectSingleNode("StatementNumber");
					if (statementNoNode != null)
					{
						strStatementNo = statementNoNode.InnerText.Trim();
					}

					int iRows = node.SelectNodes("BankStatementRows/BankStatementRow").Count;

					//2. start verifying
					status = new Status();
					status.Code = "105";
					status.Message = "Verifying bank statement #{0} with {1} row(s)";
					status.Arguments.Add(strStatementNo);
					status.Arguments.Add(iRows);
					OnStatusUpdate(status);					

	
					// A statement with no rows is counted as ignored, and two statuses explain
					// why.
					if (iRows == 0)
					{
						// no bankstatement row is existing
						status = new Status();
						status.Code = "109";
						status.Message = "No bank statement row found";
						OnStatusUpdate(status);

						status = new Status();
						status.Code = "108";
						status.Message = "Bank statement #{0} ignored";
						status.Arguments.Add(strStatementNo);
						OnStatusUpdate(status);

						iIgnoredBS++;
					}
					else
					{
						// filter bank statement rows by account number
						XmlNodeList rowNodes = node.SelectNodes(
							string.Format(
							"BankStatementRows/BankStatementRow[AccountNumber='{0}']", 
							context.CompanyAccountNumber));
						// Keeps rows whose AccountNumber text equals the company account exactly,
						// and the account is placed between single quotes in the XPath. For
						// example, 5 rows with 3 matching give 3 included and 2 ignored.
						int correctRows = rowNodes.Count;
						int incorrectRows = iRows - correctRows;

						// logging
						status = new Status();
						status.Code = "106";
						status.Message = "{0} bank statement row(s) will be included";
						status.Arguments.Add(correctRows);
						OnStatusUpdate(status);

						status = new Status();
						status.Code = "107";
						status.Message = "{0} row(s) with an incorrect bank account will be ignored";
						status.Arguments.Add(incorrectRows);
						OnStatusUpdate(status);

						if (correctRows == 0)
						{
							// no avaliable bank statement rows
							status = new Status();
							status.Code = "110";
							status.Message = "Bank account number {0} and account number {1} of imported bank statement file mismatch";
							status.Arguments.Add(context.CompanyAccountNumber);
							// The mismatch message shows the first row's account number, or an
							// empty string if there is none.
							XmlNode accountNoNode = node.SelectSingleNode("./BankStatementRows/BankStatementRow/AccountNumber");
							string strAccountNo = (accountNoNode == null ? string.Empty : accountNoNode.InnerText);
							status.Arguments.Add(strAccountNo);
							OnStatusUpdate(status);

							status = new Status();
							status.Code = "108";
							status.Message = "Bank statement #{0} ignored";
							status.Arguments.Add(strStatementNo);
							OnStatusUpdate(status);

							iIgnoredBS++;
						}
						else
						{
							// A statement counts as succeeded when at least one of its rows
							// matches the account.
							iSucceedBS++;
						}
					}
				}
				if (iTotalBS != iSucceedBS + iIgnoredBS)
				{
					throw new OperationFailedException();
				}
				// If every statement was ignored, the summary is reported and the import stops
				// with a mismatch, so nothing is written.
				if (iTotalBS == iIgnoredBS)
				{
					status = new Status();
					status.Code = "115";
					status.Message = "{0} succeeded, {1} ignored";	
					status.Arguments.Add(iSucceedBS);
					status.Arguments.Add(iIgnoredBS);
					OnStatusUpdate(status);

					throw new FileDismatchRuleException();
				}

				// apply the verification stylesheet with account and file hash parameters
				Assembly PEAssembly = Assembly.GetAssembly(typeof(InboundHandler));
				// The embedded VerifyBS.xsl receives the account number, bank account key and file
				// hash as parameters, and its output replaces xmlTemp.
				Stream xslFilterNameStream = PEAssembly.GetManifestResourceStream("PELogic.VerifyBS.xsl");
				XmlReader xslFilter = new XmlTextReader(new StreamReader(xslFilterNameStream));
				XslTransform filterTransform = new XslTransform();
				filterTransform.Load(xslFilter, null, null);
				XsltArgumentList filterParams = new XsltArgumentList();
				filterParams.AddParam("AccountNumber", "", context.CompanyAccountNumber);
				filterParams.AddParam("BankAccountKey", "", context.BankAccountKey);
				filterParams.AddParam("BankStatementFileHash", "", context.FileMD5);

				MemoryStream filterMemStream = new MemoryStream();
				filterTransform.Transform(xmlTemp, filterParams, filterMemStream, null);
				xslFilterNameStream.Close();

				filterMemStream.Seek(0, SeekOrigin.Begin);
				xmlTemp.Load(filterMemStream);
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		private void WriteViaDI()
		{
			try
			{
				Status status = new Status();
				System.Collections.IEnumerator ie = xmlTemp.DocumentElement.SelectNodes("BankStatement").GetEnumerator();
				
				//check if any bank statement has survived
				status.Code = "111";
				status.Message = "Creating bank statement(s)...";
				OnStatusUpdate(status);
				// If verification left no BankStatement element, the import stops with a mismatch
				// before DI is touched.
				if (!ie.MoveNext())
				{
					throw new FileDismatchRuleException();
				}
				
				ie.Reset();
				int iBankStatements = xmlTemp.DocumentElement.SelectNodes("BankStatement").Count;
				// The check above makes the count at least 1. With 3 statements, 32/3 gives 10
				// each; with more than 32 statements the step is 0, and Start later raises
				// progress to 100.
				int iProgressStep = progressArray[iStep] / iBankStatements;					
				
				DI.BankStatementsServiceWrapper DIW = new DI.BankStatementsServiceWrapper(iProgressStep, SBOCompany);
				DIW.BankStatementAdded += new DI.BankStatementsServiceWrapper.BankStatementAddedHandler(this.BankStatementsServiceWrapper_BankStatementAdded);
				DIW.Error += new ErrorHandler(this.BankStatementsServiceWrapper_Error);
				// On failure this throws after the wrapper has rolled back, and Start's handler
				// reports the failure.
				DIW.AddBankStatements(xmlTemp);

				status = new Status();
				status.Code = "115";
				status.Message = "{0} succeeded, {1} ignored";	
				// These counts come from PostProcess, not from the DI additions.
				status.Arguments.Add(iSucceedBS);
				status.Arguments.Add(iIgnoredBS);
				OnStatusUpdate(status);

				status = new Status();
				status.Code = "116";
				status.Message = "Operation completed successfully";
				OnStatusUpdate(status);
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		private void BankStatementsServiceWrapper_BankStatementAdded(string strStatementNo, int iRows, int iPerStep)
		{
			Status status = new Status();
			status.Code = "112";
			status.Message = "Bank statement #{0} with {1} bank statement row(s) was created successfully.";
			status.Arguments.Add(strStatementNo);
			status.Arguments.Add(iRows);
			OnStatusUpdate(status);
			
			// set flag to know whether any bank statements are created or not
			bBSAdded2DI = true;

			// Adds the per-statement share computed in WriteViaDI.
			iProgress += iPerStep;
			OnProgress(iProgress);
		}

		private void BankStatementsServiceWrapper_Error(Exception e)
		{
			// The wrapper raises a DIOperationException whose status names the statement that
			// failed.
			if (e is DIOperationException)
			{
				DIOperationException doe = e as DIOperationException;
				OnStatusUpdate(doe.Status);
			}

			// The wrapper rolls back the whole transaction, so statements added earlier are
			// undone; this status is sent only when at least one was added.
			if (bBSAdded2DI)
			{
				//when this happens, some bank statements must be imported to SAP
				Status status = new Status();
				status.Code = "114";
				status.Message = "Canceling new created bank statement(s)";
				OnStatusUpdate(status);
			}
		}

		#endregion

		#region Event Invoker
		
		protected void OnStatusUpdate(Status args)
		{
			if (StatusUpdate != null)
			{
				StatusUpdate(args);
			}
		}

		protected void OnComplete(XmlDocument xml)
		{
			if (Complete != null)
			{
				Complete(xml);
			}
		}
		
		protected void OnError(Status args)
		{
			if (Error != null)
			{
				OperationFailedException ofe = new OperationFailedException();
				// Sends the generic failure status first, unless args is that same status, so it
				// is not reported twice.
				if (args.Code != ofe.Status.Code)
				{
					OnStatusUpdate(ofe.Status);
				}
				Error(args);
			}
		}

		protected void OnProgress(int iPercentage)
		{
			if (Progress != null)
			{
				// Only increasing values up to 100 are forwarded. For example, after 68 a report
				// of 60 is dropped.
				if (iPercentage <= 100 && iLastProgress < iPercentage)
				{
					Progress(iPercentage);
					iLastProgress = iPercentage;
				}
			}
		}

		#endregion
	}
}
