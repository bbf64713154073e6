/*
 * Enumerates the fields of one issue type through the SDK's first and next calls, keeping an
 * opaque position in m_nPos, in the same pattern as IssueActionEnum. MoveNext uses the first-field
 * call while no field is held, and Reset clears the held field so the walk restarts. GetById looks
 * up a single field directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MeltaTra.Client
{
    public class IssueFieldEnum : IEnumerator
    {
        Connection m_oConnection;
        IssueField m_oCurrent;
        IntPtr m_nPos;
        uint m_nIssueType;

        //---------------------------------------------------------------
        public IssueFieldEnum(Connection oConnect, uint nIssueTypeId)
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
                // Reading Current before MoveNext fetches the first field; after the walk ends, it
                // still returns the last field.
                if (m_oCurrent == null)
                    MoveNext();

                return m_oCurrent;
            }
        }

        //---------------------------------------------------------------
        public bool MoveNext()
        {
            SDK.TIssueField tIssueField = new SDK.TIssueField();
            SDK.TPCMReturnCode errCode;

            if (m_oCurrent == null)
            {
                errCode = SDK.PCM_GetFirstIssueField(m_oConnection.Handle, m_nIssueType, ref m_nPos, ref tIssueField);
            }
            else
            {
                errCode = SDK.PCM_GetNextIssueField(m_oConnection.Handle, m_nIssueType, ref m_nPos, ref tIssueField);
            }

            m_oConnection.HandleExceptions();

            // Only pcmSuccess yields a field; IssueActionEnum also accepts
            // pcmSuccessButArrayTooSmall.
            if (errCode == SDK.TPCMReturnCode.pcmSuccess)
            {
                m_oCurrent = new IssueField(tIssueField.nId, tIssueField.nType, tIssueField.strName, tIssueField.strLabel,
    tIssueField.strDefault, tIssueField.tValueType, tIssueField.bMultiLine, tIssueField.nMaxChars, tIssueField.nMinValue, tIssueField.nMaxValue, tIssueField.strValues, m_oConnection);
                return true;
            }

            return false;
        }

        //---------------------------------------------------------------
        public IssueField GetById(uint nIssueFieldId)
        {
            SDK.TIssueField tIssueField = new SDK.TIssueField();
            // The issue type given to the constructor is not passed here.
            SDK.TPCMReturnCode errCode = SDK.PCM_GetIssueFieldById(m_oConnection.Handle, ref tIssueField, nIssueFieldId);
            m_oConnection.HandleExceptions();
            if (errCode == SDK.TPCMReturnCode.pcmSuccess)
            {
                return new IssueField(tIssueField.nId, tIssueField.nType, tIssueField.strName, tIssueField.strLabel,
    tIssueField.strDefault, tIssueField.tValueType, tIssueField.bMultiLine, tIssueField.nMaxChars, tIssueField.nMinValue, tIssueField.nMaxValue, tIssueField.strValues, m_oConnection);
            }
            else
            {
                // A failed lookup gives a placeholder instead of null: id 0, name "Unknown" and
                // value type pcmIssuevalueNone. Its Validate therefore always passes, and callers
                // such as IssueAction.MandatoryFields never receive null.
                return new IssueField(0, 0, "Unknown", "", "", SDK.TPCMIssueValueType.pcmIssuevalueNone,
                                        false, 0, 0, 0, "", m_oConnection);
            }
        }

        //---------------------------------------------------------------
        public void Reset()
        {
            m_oCurrent = null;
        }
    }
}
