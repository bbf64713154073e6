/*
 * Lists the client sessions that a server connection reports. ClientConnections reads the count
 * from the server and hands out a ClientConnectionEnum, which walks rows with first/next calls on
 * the connection handle and copies each into a read-only ClientConnection. No query handle is
 * created here, so there is nothing to dispose; every call goes through the Connection and its
 * HandleExceptions.
 */
using System;
using System.Collections;

namespace MeltaTra.Client
{
    /// <summary>
    /// A null current entry means the next MoveNext requests the first row; Reset returns to that
    /// state.
    /// </summary>
    public class ClientConnectionEnum : IEnumerator
    {
        private Connection m_oConnection;
        private ClientConnection m_oCurrent;

        // Create a connected instance of the enumerator ;
        public ClientConnectionEnum(Connection oConnect)
        {
            m_oConnection = oConnect;
            m_oCurrent = null;
        }

        public object Current
        {
            get
            {
                // Reading Current first fetches the first row when none is held; null if there is
                // none.
                if (m_oCurrent == null)
                    MoveNext();

                return m_oCurrent;
            }
        }

        public bool MoveNext()
        {
            SDK.TClientConnection tConn = new SDK.TClientConnection();
            SDK.TPCMReturnCode tRetCode;

            if (m_oCurrent == null)
                tRetCode = SDK.PCM_GetFirstClientConnection(m_oConnection.Handle, ref tConn);
            else
                tRetCode = SDK.PCM_GetNextClientConnection(m_oConnection.Handle, ref tConn);

            // Errors are handled before the code is tested; any return other than pcmSuccess ends
            // iteration.
            m_oConnection.HandleExceptions();
            if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
            {
                m_oCurrent = new ClientConnection(
                    tConn.strName.ToString(),
                    tConn.strClient.ToString(),
                    tConn.strIPAddress.ToString(),
                    tConn.tDiscTime,
                    tConn.nConnCount
                    );

                return true;
            }

            return false;
        }

        public void Reset()
        {
            m_oCurrent = null;
        }
    }

    public class ClientConnection
    {
        private string m_strName;
        private string m_strClient;
        private string m_strIPAddress;
        private DateTime m_oDiscTime;
        private int m_nConnCount;

        public ClientConnection(string strName, string strClient, string strIPAddress, SDK.TDateTime tDiscTime, int nConnCount)
        {
            m_strName = strName;
            m_strClient = strClient;
            m_strIPAddress = strIPAddress;

            // A disconnect time of 1 January 1970 means still connected and becomes default
            // DateTime, year 1, which DiscTimeString shows as "Connected"; any other value is
            // copied field by field.
            if (tDiscTime.nDay == 1 && tDiscTime.nMonth == 1 && tDiscTime.nYear == 1970)
                m_oDiscTime = new DateTime();
            else
                m_oDiscTime = new DateTime(tDiscTime.nYear, tDiscTime.nMonth, tDiscTime.nDay, tDiscTime.nHour, tDiscTime.nMinute, tDiscTime.nSecond);

            m_nConnCount = nConnCount;
        }

        public string Name { get { return m_strName; } }
        /// <summary>
        /// An empty client name is shown as "MeltaTra-Web".
        /// </summary>
        public string Client { get { if (m_strClient.Length == 0) return "MeltaTra-Web"; return m_strClient; } }
        public string IPAddress { get { return m_strIPAddress; } }
        public DateTime DiscTime { get { return m_oDiscTime; } }
        /// <summary>
        /// Year 1 comes from the 1970 marker above, or from a server year of 1, and is shown as an
        /// open connection.
        /// </summary>
        public string DiscTimeString { get { if ( m_oDiscTime.Year == 1 ) return "Connected"; return m_oDiscTime.ToString(); } }
        public int ConnCount { get { return m_nConnCount; } }
    }

    public class ClientConnections : ICollection
    {
        private Connection m_oConnection;

        public ClientConnections(Connection oConnect)
        {
            m_oConnection = oConnect;
        }

        public int Count
        {
            get
            {
                uint nCount = 0;
                // Counted by the server on every read, then converted from unsigned.
                SDK.PCM_GetClientConnectionCount(m_oConnection.Handle, ref nCount);
                m_oConnection.HandleExceptions();
                return (int)nCount;
            }
        }

        public void CopyTo(System.Array array, int index)
        {
        }

        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return this; } }

        public IEnumerator GetEnumerator()
        {
            return new ClientConnectionEnum(m_oConnection);
        }
    }
}
