/*
 * Walks the change items of one changeset through a native change query. The constructor takes its
 * own copy of the query handle. MoveNext asks the SDK for the first item while no item is held,
 * and for the next item after that, and wraps each result in a ChangeItem. Reset clears the held
 * item so the walk starts again, and Dispose or the finalizer frees the copied handle once.
 */
using System;
using System.Collections;

namespace MeltaTra.Client
{
	// Only for internal use by the ChangeItems class
	public class ChangeItemEnum: IEnumerator, IDisposable
	{
		// Properties
		private Changeset			m_oChangeset;
		private ChangeItem			m_oCurrent;
		private IntPtr				m_tChangeQueryHandle;
		private bool				m_bDisposed;

		// Constructor & Destructor
		protected internal ChangeItemEnum(Changeset oChangeset, IntPtr tChangeQueryHandle)
		{       
			m_oChangeset		= oChangeset;
			// Each enumerator works on its own copy of the handle, which Dispose below destroys;
			// the handle passed in stays with the caller.
			m_tChangeQueryHandle = SDK.PCM_CopyChangeQueryHandle(tChangeQueryHandle);
			m_oCurrent			= null;
		}
        ~ChangeItemEnum()
        {
            Dispose(false);
        }

        // Public Methods
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected virtual so that derived classes can override
        protected virtual void Dispose(bool bDisposing)
        {
            if (!m_bDisposed)
            {
                if (m_tChangeQueryHandle != IntPtr.Zero)
                {
                    // The handle is service-owned 
                    SDK.PCM_DestroyChangeQueryHandle(m_tChangeQueryHandle);
                    m_tChangeQueryHandle = IntPtr.Zero;
                }

                m_bDisposed = true;
            }
        }

        #endregion

		#region IEnumerator Members

		public object Current
		{
			get
			{
				// Reading Current before any MoveNext fetches the first item. After MoveNext has
				// returned false, the last item fetched is still returned.
				if (m_oCurrent == null)
					MoveNext();

				return m_oCurrent;
			}
		}

		public bool MoveNext()
		{
			SDK.TChangeItem tChangeItem = new SDK.TChangeItem();
			SDK.TPCMReturnCode res;

			// A null current item marks the start of the walk. If the first fetch fails,
			// m_oCurrent stays null, so the next call asks for the first item again.
			if (m_oCurrent == null)
				res = SDK.PCM_GetFirstChangeItem(Connection.Handle, m_tChangeQueryHandle, ref tChangeItem);
			else
				res = SDK.PCM_GetNextChangeItem(Connection.Handle, m_tChangeQueryHandle, ref tChangeItem);

			// Connection errors are raised here, before the return code is checked.
			Connection.HandleExceptions();

            if (res == SDK.TPCMReturnCode.pcmSuccess)
            {
                m_oCurrent = new ChangeItem(m_oChangeset, tChangeItem);

                return (true);
            }

            return (false);
        }

        public void Reset()
        {
            m_oCurrent = null;
        }

        #endregion

		// Private properties
		private Connection Connection
		{
			get
			{
				if (m_oChangeset.Stream != null)
					return (m_oChangeset.Stream.Repository.Connection);
				else
					return (m_oChangeset.Workspace.Stream.Repository.Connection);
			}
		}
	}
}
