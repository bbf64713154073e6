/*
 * Enumerable view of the fields of one issue type. Count asks the SDK directly, and each foreach
 * gets a new IssueFieldEnum that starts from the first field, so lookups are linear scans.
 */
using System.Collections;
using System.Collections.Generic;

namespace MeltaTra.Client
{
    public class IssueFields : IEnumerable
    {
        Connection m_oConnection;
        uint m_nIssueType;

        //---------------------------------------------------------------
        public IssueFields(Connection oConnect, uint nIssueTypeId)
        {
            m_oConnection = oConnect;
            m_nIssueType = nIssueTypeId;
        }

        //---------------------------------------------------------------
        public int Count
        {
            get
            {
                uint nCount = 0;
                // The return code is ignored; nCount starts at 0, which is returned if the SDK
                // call leaves it unset.
                SDK.PCM_GetIssueFieldCount(m_oConnection.Handle, m_nIssueType, ref nCount);
                m_oConnection.HandleExceptions();
                return (int)nCount;
            }
        }

        //---------------------------------------------------------------
        public IssueField ById(uint nId)
        {
            foreach (IssueField oField in this)
            {
                if (oField.Id == nId)
                {
                    return oField;
                }
            }
            return null;
        }

        //---------------------------------------------------------------
        public IssueField ByName(string strName)
        {
            // Issue.FieldByName depends on this exact, case-sensitive match. The first match wins,
            // and null is returned when no field has the name.
            foreach (IssueField oField in this)
            {
                if (oField.Name == strName)
                {
                    return oField;
                }
            }
            return null;
        }

        //---------------------------------------------------------------
        public IEnumerator GetEnumerator()
        {
            return new IssueFieldEnum(m_oConnection, m_nIssueType);
        }
    }
}
