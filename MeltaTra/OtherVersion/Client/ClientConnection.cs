using System;
using System.Collections;
using System.Collections.Generic;

namespace MeltaTra.Client
{
  /// <summary>
  /// A client connected to MeltaTra.
  /// </summary>
  public class ClientConnection
  {
    private string m_strName;
    private string m_strClient;
    private string m_strIPAddress;
    private DateTime m_oDiscTime;
    private int m_nConnCount;

    public ClientConnection(string strName, string strClient, string strIPAddress, 
      SDK.TDateTime tDiscTime, int nConnCount)
    {
      m_strName = strName;
      m_strClient = strClient;
      m_strIPAddress = strIPAddress;
      
      // The server reports a disconnect time of 1 January 1970 (any hour) for a client that is
      // still connected; that value is stored as default(DateTime) so callers can test for it.
      if (tDiscTime.nDay == 1 && tDiscTime.nMonth == 1 && tDiscTime.nYear == 1970)
      {
        m_oDiscTime = new DateTime();
      }
      else
      {
        // The fields are passed as they are; a month of 0 or a day out of range throws
        // ArgumentOutOfRangeException here.
        m_oDiscTime = new DateTime(tDiscTime.nYear, tDiscTime.nMonth, 
          tDiscTime.nDay, tDiscTime.nHour, 
          tDiscTime.nMinute, tDiscTime.nSecond);
      }
      
      m_nConnCount = nConnCount;
    }
    /// <summary>
    /// The user account name.
    /// </summary>
    public string Name
    {
      get
      {
        return m_strName;
      }
    }
    /// <summary>
    /// A string denoting the client tool the user connected from.
    /// </summary>
    public string Client
    {
      get
      {
        // An empty client string is reported as the web client, so the UI never shows a blank tool
        // name.
        if (m_strClient.Length == 0)
        {
          return "MeltaTra-Web";
        }
        else
        {
          return m_strClient;
        }
      }
    }
    /// <summary>
    /// The client ip adrress the user connected from.
    /// </summary>
    public string IPAddress
    {
      get
      {
        return m_strIPAddress;
      }
    }
    /// <summary>
    /// The time the user/client disconnected from MeltaTra.
    /// </summary>
    public  DateTime DiscTime
    {
      get
      {
        return m_oDiscTime;
      }
    }
    public string DiscTimeString
    {
      get
      {
        // Year 1 only arises from the 1970 marker in the constructor, so it means the client is
        // still connected.
        if (m_oDiscTime.Year == 1)
        {
          return "Connected";
        }
        else
        {
          // Formatted with the current culture, so the text differs between machines.
          return m_oDiscTime.ToString();
        }
      }
    }
    /// <summary>
    /// The number of clients from this user/machine name.
    /// </summary>
    public int ConnCount
    {
      get
      {
        return m_nConnCount;
      }
    }
  }

  /// <summary>
  /// A collection of client connections for a user.
  /// </summary>
  public class ClientConnections : ICollection
  {
    private Connection m_oConnection;
    
    public ClientConnections(Connection oConnect)
    {
      m_oConnection = oConnect;
    }
    #region ICollection Members
    /// <summary>
    /// The number of client connections.
    /// </summary>
    public int Count
    {
      get
      {
        // Each read asks the server again; the count is not cached and can change between calls.
        UInt32 nCount = 0;
        SDK.PCM_GetClientConnectionCount(m_oConnection.Handle, ref nCount);
        // Raises any error the SDK call left on the connection before the possibly stale count is
        // returned.
        m_oConnection.HandleExceptions();

        return (int)nCount;
      }
    }

    public void CopyTo(Array array, int index)
    {
    }

    public bool IsSynchronized
    {
      get {return false;}
    }

    public object SyncRoot
    {
      get {return this;}
    }

    /// <summary>
    /// Enumeration goes to the server through the connection; it is not a snapshot of Count.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return new ClientConnectionEnum(m_oConnection);
    }
    #endregion
  }  
}
