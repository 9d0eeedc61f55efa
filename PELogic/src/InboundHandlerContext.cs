/*
 * Carries the inputs for one import as plain string properties. InboundHandler reads the account
 * number for row filtering and verification, the currency as a mapping parameter, the file path
 * for reading, and the format content, path and name for loading rules and naming errors. It also
 * reads the file hash and bank account key for verification, and the whole context is passed on to
 * RegexConvertor.
 */
namespace PELogic
{
	public class InboundHandlerContext
	{
		#region Variables

		private string strAccount, strCurrency, strFilePath, strFile, strFormatPath, strFormatName, strFormat, strFileMD5, strCountry, strBankCode, strBankAcctKey;
		#endregion
		
		#region Properties
		public string CompanyAccountNumber
		{
			get { return strAccount; }
			set { strAccount = value; }
		}

		public string CompanyCurrency
		{
			get { return strCurrency; }
			set { strCurrency = value; }
		}

		public string FilePath
		{
			get {return strFilePath;}
			set {strFilePath = value;}
		}

		public string FileContent
		{
			get {return strFile;}
			set {strFile = value;}
		}

		public string FormatPath
		{
			get {return strFormatPath;}
			set {strFormatPath = value;}
		}
		
		public string FormatName
		{
			get {return strFormatName;}
			set {strFormatName = value;}
		}
		
		public string FormatContent
		{
			get {return strFormat;}
			set {strFormat = value;}
		}

		public string FileMD5
		{
			get { return strFileMD5; }
			set { strFileMD5 = value; }
		}

		public string Country
		{
			get { return strCountry; }
			set { strCountry = value; }
		}

		public string BankCode
		{
			get { return strBankCode; }
			set { strBankCode = value; }
		}

		public string BankAccountKey
		{
			get { return strBankAcctKey; }
			set { strBankAcctKey = value; }
		}

		#endregion

		/// <summary>
		/// Every field starts as an empty string, so no property returns null unless a caller
		/// assigns null.
		/// </summary>
		public InboundHandlerContext()
		{
			strFilePath = string.Empty;
			strFormatPath = string.Empty;
			strCurrency = string.Empty;
			strAccount = string.Empty;
			strFileMD5 = string.Empty;
			strFile = string.Empty;
			strFormat = string.Empty;
			strFormatName = string.Empty;
			strCountry = string.Empty;
			strBankCode = string.Empty;
			strBankAcctKey = string.Empty; 
		}
	}
}
