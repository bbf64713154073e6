using System;
using System.Collections;

namespace MeltaTra.Client
{
	/// <summary>
	/// Walks groups through native first/next calls, the twin of UserEnum. m_nPos is the cursor
	/// the SDK advances, and a null m_oCurrent means the walk has not started.
	/// </summary>
	public class GroupEnum : IEnumerator
	{
		protected internal GroupEnum(Connection oConnect)
		{
			m_oConnection = oConnect;
			m_oCurrent = null;
			m_nPos = 0;
		}

		public object Current
		{
			get
			{
				// Reading Current before MoveNext fetches the first group.
				if (m_oCurrent == null)
					MoveNext();
				return(m_oCurrent);
			}
		}

		public bool MoveNext()
		{
			SDK.TGroup tGroup = new SDK.TGroup();
			SDK.TPCMReturnCode tRetCode;
			if (m_oCurrent == null)
				tRetCode = SDK.PCM_GetFirstGroup(m_oConnection.Handle, ref m_nPos, ref tGroup);
			else
				tRetCode = SDK.PCM_GetNextGroup(m_oConnection.Handle, ref m_nPos, ref tGroup);
			m_oConnection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
			{
				m_oCurrent = new UserOrGroup(tGroup.nId, tGroup.strName, tGroup.strDesc, tGroup.tUserType, m_oConnection);
				return(true);
			}
			else
				return(false);
		}

		/// <summary>
		/// Returns null when no group has this ID.
		/// </summary>
		public UserOrGroup GetById(uint nGroupId)
		{
			SDK.TGroup tGroup = new SDK.TGroup();
			SDK.TPCMReturnCode tRetCode = SDK.PCM_GetGroupById(m_oConnection.Handle, ref tGroup, nGroupId);
			m_oConnection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
				return(new UserOrGroup(tGroup.nId, tGroup.strName, tGroup.strDesc, tGroup.tUserType, m_oConnection));
			else
				return(null);
		}

		public void Reset()
		{
			// The next MoveNext restarts from the first group.
			m_oCurrent = null;
		}

		private Connection m_oConnection;
		private UserOrGroup m_oCurrent;
		private uint m_nPos;
	}
}
