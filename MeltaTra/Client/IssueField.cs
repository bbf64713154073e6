/*
 * Describes one issue field: its limits, its value type and its allowed values, which the
 * constructor parses once from a semicolon-separated string. PopulateForIssue binds the field to
 * an issue, after which Value and IssueValue read that issue's value for the field; while unbound,
 * both return null. Validate checks a candidate string against the field's type and limits without
 * touching the issue.
 */
using System;
using System.Collections.Generic;

namespace MeltaTra.Client
{
    public class IssueField
    {
        private uint m_nId;
        private uint m_nType;
        private string m_strName;
        private string m_strLabel;
        private string m_strDefault;
        private SDK.TPCMIssueValueType m_tValueType;
        private bool m_bMultiLine;
        private uint m_nMaxChars;
        private int m_nMinValue;
        private int m_nMaxValue;
        private List<string> m_astrValues;
        private Issue m_oIssue;

        internal IssueField(uint nId,
uint nType,
string strName,
string strLabel,
string strDefault,
SDK.TPCMIssueValueType tValueType,
bool bMultiLine,
uint nMaxChars,
int nMinValue,
int nMaxValue,
string strValues, 
Connection oConnection)
        {
            m_nId = nId;
            m_nType = nType;
            m_strName = strName;
            m_strLabel = strLabel;
            m_strDefault = strDefault;
            m_tValueType = tValueType;
            m_bMultiLine = bMultiLine;
            m_nMaxChars = nMaxChars;
            m_nMinValue = nMinValue;
            m_nMaxValue = nMaxValue;
            m_oIssue = null;

            // Splits on every semicolon and keeps the tail after the last one, so
            // "Low;Medium;High" becomes three entries and a string with no semicolon becomes a
            // one-entry list.
            m_astrValues = new List<string>();
            string strParseValues = strValues;
            int nSemicolon = strParseValues.IndexOf(';');
            while (nSemicolon >= 0)
            {
                m_astrValues.Add(strParseValues.Substring(0, nSemicolon));
                strParseValues = strParseValues.Substring(nSemicolon + 1);
                nSemicolon = strParseValues.IndexOf(';');
            }
            m_astrValues.Add(strParseValues);
        }

        public uint Id
        {
            get { return m_nId; }
        }

        public uint Type
        {
            get { return m_nType;  }
        }

        public string Name
        {
            get { return m_strName; }
        }

        public string Label
        {
            get { return m_strLabel; }
        }

        public string Default
        {
            get { return m_strDefault; }
        }
   
        public SDK.TPCMIssueValueType ValueType
        {
            get { return m_tValueType; }
        }

        public bool MultiLine
        {
            get { return m_bMultiLine; }
        }
    
        public uint MaxChars
        {
            get { return m_nMaxChars; }
        }

        public int MinValue
        {
            get { return m_nMinValue; }
        }

        public int MaxValue
        {
            get { return m_nMaxValue; }
        }

        public List<string> Values
        {
            get { return m_astrValues; }
        }

        public string Value
        {
            get
            {
                if (m_oIssue != null)
                {
                    // A new IssueValueEnum is built on each read, so the value is fetched again
                    // every time rather than cached.
                    IssueValueEnum oValues = new IssueValueEnum(m_oIssue);
                    IssueValue oValue = oValues.GetById((ushort)m_nId);
                    return oValue.Value;
                }
                return null;
            }
        }

        public IssueValue IssueValue
        {
            get
            {
                if (m_oIssue != null)
                {
                    IssueValueEnum oValues = new IssueValueEnum(m_oIssue);
                    return oValues.GetById((ushort)m_nId);
                }
                return null;
            }
        }

        /// <summary>
        /// Stores a reference only; the issue is read later, on each Value or IssueValue access.
        /// </summary>
        public void PopulateForIssue(Issue oIssue)
        {
            m_oIssue = oIssue;
        }

        public bool Validate(string strValue, ref string strErrorMsg)
        {
            int nLen, i, nValue;

            switch (ValueType)
            {
                // Example: with MaxChars 10, a 10-character string passes and an 11-character one
                // is rejected.
                case SDK.TPCMIssueValueType.pcmIssuevalueString:
                    nLen = strValue.Length;
                    if (nLen > MaxChars)
                    {
                        strErrorMsg = "Field '" + Name + "' must be shorter than '" + MaxChars + "' characters\n";
                        return false;
                    }
                    break;

                case SDK.TPCMIssueValueType.pcmIssuevalueInteger:
                    // Each character must pass Char.IsDigit, so signs, spaces and separators are
                    // rejected here with a message naming the first such character.
                    for (i = 0; i < strValue.Length; i++)
                    {
                        if (!Char.IsDigit(strValue, i))
                        {
                            strErrorMsg = "Numeric Field '" + Name + "' cannot contain a '" + strValue.Substring(i, 1) + "'\n";
                            return false;
                        }
                    }

                    // An empty string skips the range check and counts as valid. Example: with
                    // MinValue 1 and MaxValue 10, "12" fails the range check. A value too long for
                    // int fails TryParse and gets the same message.
                    if (strValue.Length > 0)
                    {
                        if (!int.TryParse(strValue, out nValue) || nValue < MinValue || nValue > MaxValue)
                        {
                            strErrorMsg = "Field '" + Name + "' must be between '" +
                                          MinValue + "' and '" + MaxValue + "'\n";
                            return false;
                        }
                    }
                    break;
            }
            // Value types other than string and integer are never checked, so they always
            // validate. strErrorMsg is written only on failure.
            return true;
        }
    }
}
