using System;
using System.Collections;

namespace MeltaTra.Client
{
	/// <summary>
	/// Walks the custom properties of a stream, a repository (stream id 0) or the server (both
	/// ids 0). m_nPos is the cursor the SDK advances, and a null m_oCurrent means the walk has not
	/// started.
	/// </summary>
	public class CustomPropertyEnum : IEnumerator
	{
		private Connection m_oConnection;
		private uint m_nReposId;
		private uint m_nStreamId;
		private CustomProperty m_oCurrent;
		private uint m_nPos;

		protected internal CustomPropertyEnum(Connection oConnect, uint nReposId, uint nStreamId)
		{
			m_oConnection = oConnect;
			m_nReposId = nReposId;
			m_nStreamId = nStreamId;
			m_oCurrent = null;
			m_nPos = 0;
		}

		public object Current
		{
			get
			{
				// Reading Current before MoveNext fetches the first property.
				if (m_oCurrent == null)
					MoveNext();
				return m_oCurrent;
			}
		}

		public bool MoveNext()
		{
			SDK.TCustomProperty tProperty = new SDK.TCustomProperty();
			SDK.TPCMReturnCode tRetCode;
			if (m_oCurrent == null)
				tRetCode = SDK.PCM_GetFirstCustomProperty(m_oConnection.Handle, m_nReposId, m_nStreamId, ref m_nPos, ref tProperty);
			else
				tRetCode = SDK.PCM_GetNextCustomProperty(m_oConnection.Handle, m_nReposId, m_nStreamId, ref m_nPos, ref tProperty);
			m_oConnection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
			{
				m_oCurrent = new CustomProperty(tProperty.strName, tProperty.strValue);
				return true;
			}
			return false;
		}

		public void Reset()
		{
			// The next MoveNext starts again from the first property.
			m_oCurrent = null;
		}
	}

	/// <summary>
	/// One custom property: a name and its value.
	/// </summary>
	public class CustomProperty
	{
		private string m_strName;
		private string m_strValue;

		public CustomProperty(string strName, string strValue)
		{
			m_strName = strName;
			m_strValue = strValue;
		}

		public string Name { get { return m_strName; } }
		public string Value { get { return m_strValue; } }
	}

	/// <summary>
	/// The custom properties of a stream, a repository (stream id 0) or the server (both ids 0).
	/// Each query goes to the server. Nothing is cached.
	/// </summary>
	public class CustomProperties : ICollection
	{
		private Connection m_oConnection;
		private uint m_nReposId;
		private uint m_nStreamId;

		public CustomProperties(Connection oConnect, uint nReposId, uint nStreamId)
		{
			m_oConnection = oConnect;
			m_nReposId = nReposId;
			m_nStreamId = nStreamId;
		}

		public int Count
		{
			get
			{
				uint nCount = 0;
				SDK.PCM_GetCustomPropertyCount(m_oConnection.Handle, m_nReposId, m_nStreamId, ref nCount);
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
		/// Asks the server for one property by name. Returns null when there is none.
		/// </summary>
		public CustomProperty ByName(string strName)
		{
			SDK.TCustomProperty tProperty = new SDK.TCustomProperty();
			uint nPos = 0;
			SDK.TPCMReturnCode tRetCode = SDK.PCM_GetCustomPropertyValueByName(m_oConnection.Handle, m_nReposId, m_nStreamId, ref nPos, strName, ref tProperty);
			m_oConnection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
				return new CustomProperty(tProperty.strName, tProperty.strValue);
			return null;
		}

		public IEnumerator GetEnumerator()
		{
			return new CustomPropertyEnum(m_oConnection, m_nReposId, m_nStreamId);
		}
	}
}
