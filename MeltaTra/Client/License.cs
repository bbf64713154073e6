/*
 * Lists the licenses known to the connection through the SDK. Licenses gives a count and hands out
 * a LicenseEnum for each enumeration; MoveNext chooses the first or next SDK call by whether a
 * current license exists, and it copies each record's text fields into strings for a License
 * object. A License holds no connection and is not refreshed after it is built.
 */
using System;
using System.Collections;

namespace MeltaTra.Client
{
	#region LicenseEnum Class
    public class LicenseEnum : System.Collections.IEnumerator
    {
        private Connection m_oConnection;
        private License m_oCurrent;
        private UInt32 m_nPos;

        public LicenseEnum(Connection oConnect)
        {
            m_oConnection = oConnect;
            m_oCurrent = null;
            m_nPos = 0;
        }

        public object Current
        {
            get
            {
				if(m_oCurrent==null)
				{
					MoveNext();
				}
                return m_oCurrent;
            }
        }

        public bool MoveNext()
        {
			SDK.TLicense oLicense;
			SDK.TPCMReturnCode tRetCode;

			oLicense = new SDK.TLicense();

			// A null current license means the enumeration has not started or was reset, so the
			// SDK first-license call is made.
			if(m_oCurrent == null)
			{
				tRetCode = SDK.PCM_GetFirstLicense(m_oConnection.Handle, ref m_nPos, ref oLicense);

			}
			else
			{
				tRetCode = SDK.PCM_GetNextLicense(m_oConnection.Handle, ref m_nPos, ref oLicense);
			}

			m_oConnection.HandleExceptions();

			// Only pcmSuccess counts as a hit. Each text field of the SDK record is turned into a
			// string with ToString.
			if(tRetCode == SDK.TPCMReturnCode.pcmSuccess)
			{
				m_oCurrent = new License(
					oLicense.strName.ToString(),
					oLicense.strKey.ToString(),
					oLicense.strUsers.ToString(),
					oLicense.nExpires,
					oLicense.strExpiryVer.ToString(),
					oLicense.strState.ToString()
					);
				return true;
			}
			return false;
        }

		// reset position in enumerator
		public void Reset()
		{
			// Clearing the current license makes the next MoveNext start from the first license
			// again.
			m_oCurrent = null;
		}
    }
	
    #endregion

	#region License handling Classes
	#region License class
	public class License
	{
		private string m_strName;
		private string m_strKey;
		private string m_strUsers;
		private UInt32 m_nExpires;
		private string m_strExpiryVer;
		private string m_strState;

		public License(
			string strName,
			string strKey,
			string strUsers,
			UInt32 nExpires,
			string strExpiryVer,
			string strState)
		{
			m_strName = strName;
			m_strKey = strKey;
			m_strUsers = strUsers;
			m_nExpires = nExpires;
			m_strExpiryVer = strExpiryVer;
			m_strState = strState;
		}

		public string Name
		{
			get 
			{
				return m_strName;
			}
		}

		public string Key
		{
			get 
			{
				return m_strKey;
			}
		}

		public string Users
		{
			get 
			{
				return m_strUsers;
			}
		}

		public UInt32 Expires
		{
			get 
			{
				return m_nExpires;
			}
		}

		public string ExpiryVer
		{
			get 
			{
				return m_strExpiryVer;
			}
		}

		public string State
		{
			get 
			{
				return m_strState;
			}
		}
		
	}
	#endregion	
	#endregion

    /// <summary>
    /// Collection of licenses
    /// </summary>
    public class Licenses : System.Collections.ICollection
    {

        Connection m_oConnection;

        public Licenses(Connection oConnect)
        {
            m_oConnection = oConnect;
        }

        public int Count
        {
            get
            {
                uint count = 0;
                // Asks the SDK for the count separately from any enumeration, on every read.
                SDK.PCM_GetLicenseCount(m_oConnection.Handle, ref count);
                m_oConnection.HandleExceptions();
                return (int)count;
            }
        }

        public void CopyTo(System.Array array, int index)
        {
            // There is no copy to on these enumerators
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Each enumeration gets its own enumerator and cursor, so repeated loops do not
            // interfere with each other.
            return new LicenseEnum(m_oConnection);
        }
    }
}
