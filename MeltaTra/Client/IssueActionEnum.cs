/*
 * Enumerates the actions of one issue type through the SDK's first and next calls, carrying an
 * opaque position in m_nPos between them. MoveNext uses the first call while no action is held and
 * the next call afterwards. Reset clears the held action so the walk restarts. GetById fetches a
 * single action directly, outside the walk.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MeltaTra.Client
{
    public class IssueActionEnum : IEnumerator
    {
        Connection m_oConnection;
        IssueAction m_oCurrent;
        IntPtr m_nPos;
        uint m_nIssueType;

        //---------------------------------------------------------------
        public IssueActionEnum(Connection oConnect, uint nIssueTypeId)
        {
            m_oConnection = oConnect;
            m_nIssueType = nIssueTypeId;
            m_oCurrent = null;
            m_nPos = (IntPtr)0;
        }

        //---------------------------------------------------------------
        public object Current
        {
            get
            {
                // Reading Current before any MoveNext fetches the first action. After the walk
                // ends, Current keeps returning the last action, because a failed MoveNext leaves
                // m_oCurrent set.
                if (m_oCurrent == null)
                    MoveNext();

                return m_oCurrent;
            }
        }

        //---------------------------------------------------------------
        public bool MoveNext()
        {
            SDK.TIssueAction tIssueAction = new SDK.TIssueAction();
            SDK.TPCMReturnCode errCode;

            if (m_oCurrent == null)
            {
                // m_nPos is passed by reference on both calls so the SDK can keep its place
                // between them.
                errCode = SDK.PCM_GetFirstIssueAction(m_oConnection.Handle, m_nIssueType, ref m_nPos, ref tIssueAction);
            }
            else
            {
                errCode = SDK.PCM_GetNextIssueAction(m_oConnection.Handle, m_nIssueType, ref m_nPos, ref tIssueAction);
            }

            m_oConnection.HandleExceptions();

            // pcmSuccessButArrayTooSmall also yields an action, built from whatever the struct
            // holds; any other code ends the walk.
            if ((errCode == SDK.TPCMReturnCode.pcmSuccess) ||
                (errCode == SDK.TPCMReturnCode.pcmSuccessButArrayTooSmall))
            {
                m_oCurrent = new IssueAction(tIssueAction.nId, tIssueAction.nType, tIssueAction.strName, tIssueAction.strLabel,
                    tIssueAction.nEndState, tIssueAction.tEndUserType, tIssueAction.anValidEndUsers, tIssueAction.anValidOperators,
                    tIssueAction.anMandatoryFields, tIssueAction.anNotifiedUsers, tIssueAction.bNeedsDescription, tIssueAction.bRejectChanges,
                    tIssueAction.bRequiresChange, tIssueAction.bRequiresTime, m_oConnection);
                return true;
            }

            return false;
        }

        //---------------------------------------------------------------
        public IssueAction GetById(	uint nIssueActionId	)
        {
            SDK.TIssueAction tIssueAction = new SDK.TIssueAction();
            // Looks the id up without the issue type used by the walk. It returns null on failure,
            // unlike IssueFieldEnum.GetById.
            SDK.TPCMReturnCode errCode = SDK.PCM_GetIssueActionById(m_oConnection.Handle, ref tIssueAction, nIssueActionId);
            m_oConnection.HandleExceptions();
            if (errCode == SDK.TPCMReturnCode.pcmSuccess)
            {
                return new IssueAction(tIssueAction.nId, tIssueAction.nType, tIssueAction.strName, tIssueAction.strLabel,
                    tIssueAction.nEndState, tIssueAction.tEndUserType, tIssueAction.anValidEndUsers, tIssueAction.anValidOperators,
                    tIssueAction.anMandatoryFields, tIssueAction.anNotifiedUsers, tIssueAction.bNeedsDescription, tIssueAction.bRejectChanges,
                    tIssueAction.bRequiresChange, tIssueAction.bRequiresTime, m_oConnection);
            }
            return null;
        }

        //---------------------------------------------------------------
        public void Reset()
        {
            // m_nPos is left as it is; the next MoveNext calls the first-item function, which
            // receives it by reference.
            m_oCurrent = null;
        }
    }
}
