using System;
using System.Collections;

namespace MeltaTra.Client
{
	/// <summary>
	/// Walks the server's event log with a counter cursor. Only pcmSuccess yields an item.
	/// </summary>
	public class EventEnum : IEnumerator
	{
		private Connection m_oConnection;
		private Event m_oCurrent;
		private uint m_nPos;

		protected internal EventEnum(Connection oConnect)
		{
			m_oConnection = oConnect;
			m_oCurrent = null;
			m_nPos = 0;
		}

		public object Current
		{
			get
			{
				// Reading Current before any MoveNext fetches the first event.
				if (m_oCurrent == null)
					MoveNext();
				return m_oCurrent;
			}
		}

		public bool MoveNext()
		{
			SDK.TEvent tEvent = new SDK.TEvent();
			SDK.TPCMReturnCode tRetCode;
			if (m_oCurrent == null)
				tRetCode = SDK.PCM_GetFirstEvent(m_oConnection.Handle, ref m_nPos, ref tEvent);
			else
				tRetCode = SDK.PCM_GetNextEvent(m_oConnection.Handle, ref m_nPos, ref tEvent);
			m_oConnection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
			{
				m_oCurrent = new Event(tEvent);
				return true;
			}
			return false;
		}

		public void Reset()
		{
			// The next MoveNext starts again from the first event.
			m_oCurrent = null;
		}
	}

	/// <summary>
	/// One entry of the server's event log, as the server reported it.
	/// </summary>
	public class Event
	{
		private SDK.TEvent m_tEvent;

		internal Event(SDK.TEvent tEvent)
		{
			m_tEvent = tEvent;
		}

		/// <summary>
		/// The time as the server sent it, with no time-zone conversion
		/// </summary>
		public DateTime Time
		{
			get
			{
				SDK.TDateTime tTime = m_tEvent.tDateTime;
				return new DateTime(tTime.nYear, tTime.nMonth, tTime.nDay, tTime.nHour, tTime.nMinute, tTime.nSecond);
			}
		}
		public string User { get { return m_tEvent.strUser; } }
		public string Type { get { return m_tEvent.strType; } }
		public string Description { get { return m_tEvent.strDescription; } }
	}

	/// <summary>
	/// The server's event log. Each query goes to the server. Nothing is cached.
	/// </summary>
	public class Events : ICollection
	{
		private Connection m_oConnection;

		public Events(Connection oConnect)
		{
			m_oConnection = oConnect;
		}

		public int Count
		{
			get
			{
				uint nCount = 0;
				SDK.PCM_GetEventCount(m_oConnection.Handle, ref nCount);
				m_oConnection.HandleExceptions();
				return (int)nCount;
			}
		}

		public void CopyTo(Array array, int index)
		{
		}

		public bool IsSynchronized { get { return false; } }
		public object SyncRoot { get { return this; } }

		public IEnumerator GetEnumerator()
		{
			return new EventEnum(m_oConnection);
		}
	}
}
