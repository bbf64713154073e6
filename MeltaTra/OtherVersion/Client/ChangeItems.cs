/*
 * Wraps a native change query for one changeset, built either from the repository and a change id
 * string or from a workspace change of a given type, and exposes it as a collection. Count asks
 * the SDK directly. Enumeration hands the handle to a ChangeItemEnum that works on its own copy,
 * so each foreach or ById call runs the query again. After Dispose the handle is destroyed, and
 * any use through ChangeQueryHandle throws ObjectDisposedException.
 */
using System;
using System.Collections;

namespace MeltaTra.Client
{
	public class ChangeItems : ICollection, IDisposable
	{
		// Properties
		private Changeset			m_oChangeset;
		private IntPtr				m_tChangeQueryHandle;
		private bool				m_bDisposed;

		// Constructor & Destructor
		internal ChangeItems(Changeset oChangeset, string strChangeId)
		{
			// m_oChangeset must be set before Connection is read, since the Connection property
			// goes through it. This constructor also needs the changeset's Stream to be non-null.
			m_oChangeset = oChangeset; 
			m_bDisposed = false;
			m_tChangeQueryHandle = SDK.PCM_CreateChangeQueryHandle(Connection.Handle, m_oChangeset.Stream.Repository.Id, strChangeId);
			Connection.HandleExceptions();
		}

		internal ChangeItems(Changeset oChangeset, SDK.TPCMWSChangesType tType, uint nChangeID)
		{
			m_oChangeset = oChangeset; 
			m_bDisposed = false;
			m_tChangeQueryHandle = SDK.PCM_CreateWSChangeQueryHandle(Connection.Handle, 
				oChangeset.Workspace.Handle, tType, nChangeID);
			Connection.HandleExceptions();
		}

        ~ChangeItems()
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

		// Overloaded properties
		public ChangeItem ById(uint nId)
		{
			// Linear scan that compares each item's Item value and returns the first match, or
			// null when none matches. foreach disposes the enumerator, and with it the copied
			// handle, even on early return.
			foreach (ChangeItem oChangeItem in this)
			{
				if (oChangeItem.Item == nId)
					return (oChangeItem);
			}
			
			return null;
		}

		// Other public members
		public int Count 
		{
			get
			{
				uint nChangeItemCount = 0;
				SDK.PCM_GetChangeItemCount(Connection.Handle, ChangeQueryHandle, ref nChangeItemCount);
				Connection.HandleExceptions();
				
				return ((int) nChangeItemCount);
			}
		}
		
		public void CopyTo(Array array, int index)
		{
		}
		
		public bool IsSynchronized 
		{
			get
			{
				return false;
			}
		}
		
		public object SyncRoot 
		{
			get
			{
				return this;
			}
		}

		public IEnumerator GetEnumerator()
		{
			// Going through ChangeQueryHandle makes a disposed collection throw instead of passing
			// out a zero handle.
			return (new ChangeItemEnum(m_oChangeset, ChangeQueryHandle));
		}

		// Private properties
		private Connection Connection
		{
			get
			{
				// Uses the changeset's stream when it has one, otherwise the stream of its
				// workspace.
				if (m_oChangeset.Stream != null)
					return (m_oChangeset.Stream.Repository.Connection);
				else
					return (m_oChangeset.Workspace.Stream.Repository.Connection);
			}
		}

		private IntPtr ChangeQueryHandle
		{
			get
			{
				if (m_bDisposed) 
				{
					throw new ObjectDisposedException(this.ToString());
				}
				else
				{
					return m_tChangeQueryHandle;
				}
			}								
			set
			{
				if (m_bDisposed) 
				{
					throw new ObjectDisposedException(this.ToString());
				}
				else
				{
					m_tChangeQueryHandle = value;
				}
			}								
		}
	}
}
