using System;
using System.Text.RegularExpressions;
using System.Xml;

namespace PELogic
{
	/// <summary>
	/// Parses a bank statement file into an XmlDocument by the format's conversion rule.
	/// The rule's document element stands for the whole file; every element below it is a rule
	/// node whose name is the node ID and the name of the elements it produces, whose attribute
	/// Alias is the name shown to users and whose attribute Regex is a .NET regular expression
	/// (multiline). Each match of a node's Regex in its parent's text (the whole file for the top
	/// nodes, else the text of the parent's match) adds one element named after the node, holding
	/// one element per named group that took part in the match, then the elements of the node's
	/// own child rule nodes applied to the matched text. For example
	/// &lt;File&gt;&lt;Statement Alias="Statement" Regex="..."&gt;&lt;Row Alias="Transaction" Regex="^:61:(?'ValueDate'\d{6})..."/&gt;&lt;/Statement&gt;&lt;/File&gt;
	/// gives &lt;File&gt;&lt;Statement&gt;&lt;StatementNumber&gt;...&lt;/StatementNumber&gt;&lt;Row&gt;&lt;ValueDate&gt;261202&lt;/ValueDate&gt;...&lt;/Row&gt;...&lt;/Statement&gt;&lt;/File&gt;.
	/// </summary>
	public class RegexConvertor
	{
		#region Events

		/// <summary>
		/// Raised after each match of a top rule node with the share of the file passed, 0 to 100.
		/// </summary>
		public event ProgressChangeHandler ProgressChange;

		#endregion

		#region Fields

		private InboundHandlerContext context;
		private int iFileLength;

		#endregion

		#region Public Methods

		public XmlDocument Parse(string strBankFile, XmlDocument xmlCRule, InboundHandlerContext context)
		{
			this.context = context;
			iFileLength = strBankFile.Length;

			XmlDocument xmlResult = new XmlDocument();
			xmlResult.AppendChild(xmlResult.CreateElement(xmlCRule.DocumentElement.Name));
			ApplyRuleNodes(xmlCRule.DocumentElement, strBankFile, xmlResult.DocumentElement, true);
			return xmlResult;
		}

		#endregion

		#region Private Methods

		private void ApplyRuleNodes(XmlElement ruleParent, string strText, XmlElement resultParent, bool bTopNodes)
		{
			foreach (XmlNode childNode in ruleParent.ChildNodes)
			{
				XmlElement ruleNode = childNode as XmlElement;
				if (ruleNode == null)
				{
					continue;
				}

				if (!ruleNode.HasAttribute("Regex"))
				{
					throw new InvalidCRuleException(context.FormatName);
				}

				string strRegex = ruleNode.GetAttribute("Regex");
				Regex regex;
				try
				{
					regex = new Regex(strRegex, RegexOptions.Multiline);
				}
				catch (ArgumentException)
				{
					throw new InvalidRegexException(strRegex, ruleNode.Name, ruleNode.GetAttribute("Alias"), context.FormatName);
				}

				foreach (Match match in regex.Matches(strText))
				{
					XmlElement element = resultParent.OwnerDocument.CreateElement(ruleNode.Name);
					resultParent.AppendChild(element);

					foreach (string strGroupName in regex.GetGroupNames())
					{
						int iGroupNumber;
						Group group = match.Groups[strGroupName];
						// numbered groups are left out, only named groups give elements
						if (int.TryParse(strGroupName, out iGroupNumber) || !group.Success)
						{
							continue;
						}
						XmlElement groupElement = element.OwnerDocument.CreateElement(strGroupName);
						groupElement.InnerText = group.Value;
						element.AppendChild(groupElement);
					}

					ApplyRuleNodes(ruleNode, match.Value, element, false);

					if (bTopNodes)
					{
						OnProgressChange((match.Index + match.Length) * 100 / iFileLength);
					}
				}
			}
		}

		#endregion

		#region Event Invoker

		protected void OnProgressChange(int iPercentage)
		{
			if (ProgressChange != null)
			{
				ProgressChange(iPercentage);
			}
		}

		#endregion
	}
}
