using System;
using System.Collections;

namespace MeltaTra.Client
{
	/// <summary>
	/// Walks the file types of a repository, or the server-wide ones for repository id 0. The
	/// cursor is held on the connection side, and a null m_oCurrent means the walk has not started.
	/// </summary>
	public class FileTypeEnum : IEnumerator
	{
		private Connection m_oConnection;
		private uint m_nReposId;
		private FileType m_oCurrent;

		protected internal FileTypeEnum(Connection oConnect, uint nReposId)
		{
			m_oConnection = oConnect;
			m_nReposId = nReposId;
			m_oCurrent = null;
		}

		public object Current
		{
			get
			{
				// Reading Current before MoveNext fetches the first file type.
				if (m_oCurrent == null)
					MoveNext();
				return m_oCurrent;
			}
		}

		public bool MoveNext()
		{
			SDK.TFileType tFileType = new SDK.TFileType();
			SDK.TPCMReturnCode tRetCode;
			if (m_oCurrent == null)
				tRetCode = SDK.PCM_GetFirstFileType(m_oConnection.Handle, m_nReposId, ref tFileType);
			else
				tRetCode = SDK.PCM_GetNextFileType(m_oConnection.Handle, m_nReposId, ref tFileType);
			m_oConnection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
			{
				m_oCurrent = new FileType(tFileType);
				return true;
			}
			return false;
		}

		public void Reset()
		{
			// The next MoveNext starts again from the first file type.
			m_oCurrent = null;
		}
	}

	/// <summary>
	/// One file type as reported by the server.
	/// </summary>
	public class FileType
	{
		private SDK.TFileType m_tFileType;

		internal FileType(SDK.TFileType tFileType)
		{
			m_tFileType = tFileType;
		}

		/// <summary>
		/// The type name, as a change item or file revision names it
		/// </summary>
		public string Type { get { return m_tFileType.strType; } }
	}

	/// <summary>
	/// The file types of a repository, or the server-wide ones for repository id 0. Each query
	/// goes to the server. Nothing is cached.
	/// </summary>
	public class FileTypes : ICollection
	{
		private Connection m_oConnection;
		private uint m_nReposId;

		public FileTypes(Connection oConnect, uint nReposId)
		{
			m_oConnection = oConnect;
			m_nReposId = nReposId;
		}

		public int Count
		{
			get
			{
				uint nCount = 0;
				SDK.PCM_GetFileTypeCount(m_oConnection.Handle, m_nReposId, ref nCount);
				m_oConnection.HandleExceptions();
				return (int)nCount;
			}
		}

		public void CopyTo(Array array, int index)
		{
		}

		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return this; } }

		/// <summary>
		/// Asks the server for one file type by name. Returns null when there is none.
		/// </summary>
		public FileType ByType(string strType)
		{
			SDK.TFileType tFileType = new SDK.TFileType();
			SDK.TPCMReturnCode tRetCode = SDK.PCM_GetFileType(m_oConnection.Handle, m_nReposId, ref tFileType, strType);
			m_oConnection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
				return new FileType(tFileType);
			return null;
		}

		public IEnumerator GetEnumerator()
		{
			return new FileTypeEnum(m_oConnection, m_nReposId);
		}
	}
}
