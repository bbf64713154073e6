/*
 * Steps through issue query results, turning each SDK issue record into a new Issue bound to the
 * repository. Every SDK call is made under a lock on the repository's Connection. Built with no
 * repository, it yields nothing, and its Dispose only marks it disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace MeltaTra.Client
{
    /// <summary>
    /// Walks the results of an issue query. The query handle belongs to the Issues collection
    /// that hands it over, which destroys it; the enumerator keeps that collection alive.
    /// </summary>
    public class IssueEnum : IEnumerator, IDisposable
    {
        Issues m_oIssues;
        Repository m_oRepository;
        Issue m_oCurrent;
        IntPtr m_tIssueQueryHandle;
        bool m_bDisposed;

        //---------------------------------------------------------------
        public IssueEnum()
        {
            // With no repository MoveNext returns false at once, so this constructor gives an
            // empty enumeration.
            m_oRepository = null;
            m_oCurrent = null;
        }

        //---------------------------------------------------------------
        public IssueEnum(Repository oRepository, IntPtr tIssueQueryHandle, Issues oIssues = null)
        {
            m_oIssues = oIssues;
            m_oRepository = oRepository;
            m_oCurrent = null;
            m_tIssueQueryHandle = tIssueQueryHandle;
        }

        //---------------------------------------------------------------
        public IssueEnum(Repository oRepository)
        {
            // The query handle stays IntPtr.Zero here, and MoveNext passes it to the SDK calls as
            // it stands.
            m_oRepository = oRepository;
            m_oCurrent = null;
        }

        //---------------------------------------------------------------
        ~IssueEnum()
        {
            Dispose(false);
        }

        //---------------------------------------------------------------
        protected virtual void Dispose(bool bDisposing)
        {
            if (m_oRepository == null)
            {
                m_bDisposed = true;
                return;
            }

            // Locking the connection keeps the release from interleaving with other calls on the
            // same connection.
            lock (m_oRepository.Connection)
            {
                if (!m_bDisposed)
                {
                    // The current Issue is disposed only on an explicit Dispose; from the
                    // finalizer it is left to its own finalizer.
                    if (bDisposing && m_oCurrent != null)
                    {
                        m_oCurrent.Dispose();
                    }
                    m_bDisposed = true;
                }
            }
        }

        //---------------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        //---------------------------------------------------------------
        public object Current
        {
            get
            {
                // As in the other enumerators, reading Current before MoveNext triggers the first
                // fetch.
                if (m_oCurrent == null)
                    MoveNext();

                return m_oCurrent;
            }
        }

        //---------------------------------------------------------------
        public bool MoveNext()
        {
            if (m_oRepository == null)
            {
                return false;
            }

            lock (m_oRepository.Connection)
            {
                SDK.TIssue tIssue = new SDK.TIssue();
                SDK.TPCMReturnCode errCode;

                // No issue held means the walk is at its start, so the first-result call is used;
                // Reset relies on this to restart.
                if (m_oCurrent == null)
                {
                    errCode = SDK.PCM_GetFirstIssue(m_oRepository.Connection.Handle, m_tIssueQueryHandle, ref tIssue);
                }
                else
                {
                    errCode = SDK.PCM_GetNextIssue(m_oRepository.Connection.Handle, m_tIssueQueryHandle, ref tIssue);
                }

                m_oRepository.Connection.HandleExceptions();

                // Only pcmSuccess yields an issue. The Issue replaced here is not disposed, so
                // only the last one is released by Dispose(true).
                if (errCode == SDK.TPCMReturnCode.pcmSuccess)
                {
                    m_oCurrent = new Issue(tIssue.nId, tIssue.strRef, tIssue.nTypeId, tIssue.nStateId, tIssue.nUserId, tIssue.nReviewChangeId, m_oRepository);
                    return true;
                }

                return false;
            }
        }

        //---------------------------------------------------------------
        public void Reset()
        {
            m_oCurrent = null;
        }
    }
}
