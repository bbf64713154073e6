/*
 * Walks the issue actions of one issue type through SDK calls on a shared connection handle,
 * wrapping each returned record in an IssueAction. Whether m_oCurrent is null decides between the
 * get-first and get-next calls, and m_nPos carries the cursor between them. GetById looks up one
 * action by id without touching the cursor.
 */
using System;
using System.Collections.Generic;

namespace MeltaTra.Client
{
    /// <summary>
    /// IEnumerator object for cycling through issue actioms
    /// </summary>
    public class IssueActionEnum : System.Collections.IEnumerator
    {
        private Connection m_oConnection = null;
        private IssueAction m_oCurrent = null;
        /// <summary>
        /// Position value passed by reference to the SDK; it starts at IntPtr.Zero and is updated
        /// in place by each get-first or get-next call.
        /// </summary>
        private IntPtr m_nPos;
        private UInt32 m_nIssueType;
        public IssueActionEnum(Connection oConnect, UInt32 nIssueTypeId)
        {
            m_oConnection = oConnect;
            m_nIssueType = nIssueTypeId;
            m_oCurrent = null;
            m_nPos = IntPtr.Zero;
        }
        public Object Current
        {
            get
            {
                // Reading Current before any MoveNext fetches the first action; if that fails,
                // null is returned.
                if (m_oCurrent == null)
                {
                    MoveNext();
                }

                return m_oCurrent;
            }
        }
        public Boolean MoveNext()
        {
            SDK.TIssueAction issAction = new SDK.TIssueAction();
            SDK.TPCMReturnCode retVal;
            if (m_oCurrent == null)
            {
                retVal = SDK.PCM_GetFirstIssueAction(m_oConnection.Handle, m_nIssueType, ref m_nPos, ref issAction);
            }
            else
            {
                retVal = SDK.PCM_GetNextIssueAction(m_oConnection.Handle, m_nIssueType, ref m_nPos, ref issAction);
            }

            // Errors recorded on the connection are handled before the return code is inspected.
            m_oConnection.HandleExceptions();
            // A too-small-array result still counts as a fetched item, so the record is wrapped as
            // returned.
            if (retVal == SDK.TPCMReturnCode.pcmSuccess || retVal == SDK.TPCMReturnCode.pcmSuccessButArrayTooSmall)
            {
                m_oCurrent = new IssueAction(issAction.nId, issAction.nType, issAction.strName, issAction.strLabel,
                    issAction.nEndState, issAction.tEndUserType, issAction.anValidEndUsers,issAction.anValidOperators,
                    issAction.anMandatoryFields, issAction.anNotifiedUsers, issAction.bNeedsDescription,
                    issAction.bRejectChanges, issAction.bRequiresChange, issAction.bRequiresTime, m_oConnection);
                return true;
            }
            else
            {
                // m_oCurrent keeps the last item, so Current still returns it after the end.
                return false;
            }
        }
        public IssueAction GetById(UInt32 nIssueActionId)
        {
            SDK.TIssueAction issAction = new SDK.TIssueAction();
            SDK.TPCMReturnCode retVal = SDK.PCM_GetIssueActionById(m_oConnection.Handle, ref issAction, nIssueActionId);
            m_oConnection.HandleExceptions();
            // Only plain success yields an object here, so the too-small-array code gives null.
            if (retVal == SDK.TPCMReturnCode.pcmSuccess)
            {
                return new IssueAction(issAction.nId, issAction.nType, issAction.strName, issAction.strLabel,
                   issAction.nEndState, issAction.tEndUserType, issAction.anValidEndUsers,issAction.anValidOperators,
                   issAction.anMandatoryFields, issAction.anNotifiedUsers, issAction.bNeedsDescription,
                   issAction.bRejectChanges, issAction.bRequiresChange, issAction.bRequiresTime, m_oConnection);
            }
            else
            {
                return null;
            }
        }
        public void Reset()
        {
            // The next MoveNext then calls get-first again, passing m_nPos unchanged.
            m_oCurrent = null;
        }

    }

}
