/*
 * Enumerable view of the actions of one issue type. Count asks the SDK directly, and each foreach
 * gets a new IssueActionEnum that starts from the first action, so ById and ByName are linear
 * scans.
 */
using System.Collections;
using System.Collections.Generic;

namespace MeltaTra.Client
{
    public class IssueActions : IEnumerable
    {
        Connection m_oConnection;
        uint m_nIssueType;

        //---------------------------------------------------------------
        public IssueActions(Connection oConnect, uint nIssueTypeId)
        {
            m_oConnection = oConnect;
            m_nIssueType = nIssueTypeId;
        }

        //---------------------------------------------------------------
        public int Count
        {
            get
            {
                // nCount starts at 0 and the return code is ignored, so 0 is returned if the SDK
                // call leaves it untouched.
                uint nCount = 0;
                SDK.PCM_GetIssueActionCount(m_oConnection.Handle, m_nIssueType, ref nCount);
                m_oConnection.HandleExceptions();
                return (int)nCount;
            }
        }

        //---------------------------------------------------------------
        public IssueAction ById(uint nId)
        {
            // The first action with this id wins; null is returned when the walk ends without a
            // match.
            foreach (IssueAction oAction in this)
            {
                if ( oAction.Id == nId )
                {
                    return oAction;
                }
            }
            return null;
        }

        //---------------------------------------------------------------
        public IssueAction ByName(string strName)
        {
            foreach (IssueAction oAction in this)
            {
                // Names are compared with ordinal, case-sensitive string equality.
                if (oAction.Name == strName)
                {
                    return oAction;
                }
            }
            return null;
        }

        //---------------------------------------------------------------
        public IEnumerator GetEnumerator()
        {
            return new IssueActionEnum(m_oConnection, m_nIssueType);
        }
    }
}
