using System;
using System.Collections;

namespace MeltaTra.Client
{
    /// <summary>
    /// Walks the server's client connections, one SDK call per step. Current being null means the
    /// next MoveNext restarts from the first connection.
    /// </summary>
    public class ClientConnectionEnum: IEnumerator
    {
         private MeltaTra.Client.Connection m_oConnection;
        private MeltaTra.Client.ClientConnection m_oCurrent;

		public ClientConnectionEnum(MeltaTra.Client.Connection oConnect) 
		{
            m_oConnection = oConnect;
			m_oCurrent = null;
		}

        public object Current
        {
            get
            {
                // Reading Current before MoveNext fetches the first entry on demand. If there are
                // none, Current stays null.
                if (null == m_oCurrent)
                    MoveNext();
                return m_oCurrent;
            }
        }


        public bool MoveNext()
        {
            SDK.TClientConnection tConn = new SDK.TClientConnection();
            SDK.TPCMReturnCode rc;
            if (m_oCurrent == null)
                rc = SDK.PCM_GetFirstClientConnection(m_oConnection.Handle, ref tConn);
            else
                rc = SDK.PCM_GetNextClientConnection(m_oConnection.Handle, ref tConn);

            // This runs before the return code is tested so that SDK errors surface as exceptions,
            // not as a quiet end of the list.
            m_oConnection.HandleExceptions();

            if (rc == SDK.TPCMReturnCode.pcmSuccess)
            {
                // On failure or at the end of the list, m_oCurrent keeps the last entry, so
                // Current does not become null once iteration ends.
                m_oCurrent = new ClientConnection(tConn.strName.ToString(), tConn.strClient.ToString(), tConn.strIPAddress.ToString(), tConn.tDiscTime, tConn.nConnCount);
                return true;
            }
            else
                return false;
        }

        public void Reset()
        {
            // Clearing the current entry makes the next MoveNext call the "first" SDK function
            // again.
            m_oCurrent = null;
        }
    }

    /// <summary>
    /// Another version's form of a client connection. ClientConnectionEnum builds the
    /// ClientConnection of ClientConnection.cs, so this one keeps a name of its own.
    /// </summary>
    public class ClientConnectionInfo
    {
        /// <summary>
        /// The disconnection time of the client.
        /// </summary>
        public System.DateTime DisconnectionTime
        {
            get; set;
        }

        /// <summary>
        /// The connection count of the client
        /// </summary>
        public uint ConnectionCount
        {
            get; set;
        }

        /// <summary>
        /// Thes user plus machine name of the client
        /// </summary>
        public String Name
        {
            get; set;
        }

        /// <summary>
        /// The actual client (machine) name
        /// </summary>
        public String Client
        {
            get; set;
        }

        /// <summary>
        /// The IP address of the client
        /// </summary>
        public String IPAddress
        {
            get; set;
        }

        internal ClientConnectionInfo(String Name, String Client, String IP, SDK.TDateTime DiscTime, uint Count)
        {
            this.Name = Name;
            this.Client = Client;
            this.IPAddress = IP;
            // The constructor throws if the SDK returns a zero year, month or day, because
            // DateTime rejects those values.
            DisconnectionTime = new DateTime(DiscTime.nYear, DiscTime.nMonth, DiscTime.nDay, DiscTime.nHour, DiscTime.nMinute, DiscTime.nSecond);
            this.ConnectionCount = Count;
        }
    }
}
