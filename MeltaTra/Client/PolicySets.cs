/*
 * Wraps the SDK's policy-set calls in .NET collection types. PolicySets gives a live count, a
 * lookup by ID and an enumerator; PolicySetEnum walks the SDK's first/next cursor on one
 * connection and builds a new PolicySet at each step. A PolicySet keeps the fields it was built
 * with and loads its policy list once, on the first read of PolicyArray. Policies is a thin view
 * over one set that answers Count from the SDK and lookups from the cached list.
 * Connection.HandleExceptions is called after single SDK calls and after each cursor walk.
 */
namespace MeltaTra.Client
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Holds one policy as read from the SDK: name, description and its default in both string and
    /// bool form. Nothing changes these after construction.
    /// </summary>
    public class Policy
    {
        string m_strName;
        string m_strDescription;
        string m_strDefault;
        bool m_bDefault;

        public Policy(string strName, string strDescription, string strDefault, bool bDefault)
        {
            m_strName = strName;
            m_strDescription = strDescription;
            m_bDefault = bDefault;
            m_strDefault = strDefault;
        }

        public string Name
        {
            get { return m_strName; }
        }

        public string Description
        {
            get { return m_strDescription; }
        }

        public bool DefaultBool
        {
            get { return m_bDefault; }
        }

        public string DefaultString
        {
            get { return m_strDefault; }
        }
    }


    /// <summary>
    /// Policies of a PolicySet
    /// </summary>
    public class Policies : System.Collections.IEnumerable
    {
        PolicySet m_oPolicySet;

        public Policies(PolicySet oPolicySet)
        {
            m_oPolicySet = oPolicySet;
        }

        /// <summary>
        /// Asks the SDK on every read instead of counting the cached list. The return code is not
        /// checked, so count keeps its start value of 0 when the call does not set it.
        /// </summary>
        public int Count
        {
            get
            {
                uint count = 0;
                SDK.PCM_GetPolicyCount(m_oPolicySet.Connection.Handle, m_oPolicySet.ID, ref count);
                m_oPolicySet.Connection.HandleExceptions();
                // The cast is unchecked by default, so a count above int.MaxValue would come out
                // negative.
                return (int)count;
            }
        }

        /// <summary>
        /// Linear scan with case-sensitive string equality; the first match wins and null means no
        /// match. Enumerating loads the policies if they were not loaded yet.
        /// </summary>
        public Policy ByName(string strName)
        {
            foreach (Policy oPolicy in this)
            {
                if (oPolicy.Name == strName)
                    return oPolicy;
            }

            return null;
        }

        /// <summary>
        /// Same scan as ByName but on Description, so two policies sharing a description give the
        /// earlier one.
        /// </summary>
        public Policy ByDescription(string strDescription)
        {
            foreach (Policy oPolicy in this)
            {
                if (oPolicy.Description == strDescription)
                    return oPolicy;
            }

            return null;
        }

        /// <summary>
        /// Copies the cached list into a new one, so the returned enumerator is not invalidated if
        /// the set's list is cleared or refilled during the walk. Reading PolicyArray here triggers
        /// the first load.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            List<Policy> policyList = new List<Policy>();
            foreach (Policy oPolicy in m_oPolicySet.PolicyArray)
            {
                policyList.Add(oPolicy);
            }

            return policyList.GetEnumerator();
        }
    }

    /// <summary>
    /// Enumerator for PolicySets
    /// </summary>
    public class PolicySetEnum : System.Collections.IEnumerator
    {
        Connection m_oConnection;
        /// <summary>
        /// Null means no step has been taken yet; MoveNext uses this to choose between the first
        /// and the next SDK call.
        /// </summary>
        PolicySet m_oCurrent;
        /// <summary>
        /// The same struct is passed by reference to every call, so GetNextPolicySet receives the
        /// record that the previous call filled in.
        /// </summary>
        SDK.TPolicySet m_tPolicySet;

        public PolicySetEnum(Connection oConnect)
        {
            m_oConnection = oConnect;
            m_oCurrent = null;
            m_tPolicySet = new SDK.TPolicySet();
        }

        /// <summary>
        /// Reading Current before any MoveNext takes the first step itself, giving the first set,
        /// or null when there is none.
        /// </summary>
        public object Current
        {
            get
            {
                if (m_oCurrent == null)
                    MoveNext();

                return m_oCurrent;
            }
        }

        /// <summary>
        /// Each success builds a new PolicySet that shares this enumerator's connection. On a
        /// non-success result it returns false and leaves the last set as Current, so calling again
        /// asks GetNextPolicySet once more.
        /// </summary>
        public bool MoveNext()
        {
            SDK.TPCMReturnCode tResult;
            if (m_oCurrent == null)
                tResult = SDK.PCM_GetFirstPolicySet(m_oConnection.Handle, ref m_tPolicySet);
            else
                tResult = SDK.PCM_GetNextPolicySet(m_oConnection.Handle, ref m_tPolicySet);

            m_oConnection.HandleExceptions();

            if (tResult == SDK.TPCMReturnCode.pcmSuccess)
            {
                m_oCurrent = new PolicySet(m_tPolicySet.nID,
                                                                    m_tPolicySet.nReposID,
                                                                    m_tPolicySet.nStreamID,
                                                                    m_tPolicySet.nUserID,
                                                                    m_tPolicySet.strPath,
                                                                    m_tPolicySet.strName,
                                                                    m_tPolicySet.strDescription,
                                                                    m_oConnection);
                return true;
            }

            return false;
        }

        /// <summary>
        /// With m_oCurrent cleared, the next MoveNext starts over with PCM_GetFirstPolicySet.
        /// </summary>
        public void Reset()
        {
            m_oCurrent = null;
        }
    }

    /// <summary>
    /// PolicySet
    /// </summary>
    public class PolicySet
    {
        uint m_nID;
        uint m_nReposID;
        uint m_nStreamID;
        uint m_nUserID;
        string m_strPath;
        string m_strName;
        string m_strDescription;
        /// <summary>
        /// Cache filled by LoadPolicies; it is never reloaded once m_bLoadedPolicies is true.
        /// </summary>
        List<Policy> m_arrPolicies;
        bool m_bLoadedPolicies;
        Connection m_oConnection;

        public PolicySet(uint nID,
                                     uint nReposID,
                                     uint nStreamID,
                                     uint nUserID,
                                     string strPath,
                                     string strName,
                                     string strDescription,
                                     Connection oConnection)
        {
            m_nID = nID;
            m_nReposID = nReposID;
            m_nStreamID = nStreamID;
            m_nUserID = nUserID;
            m_strPath = strPath;
            m_strName = strName;
            m_strDescription = strDescription;
            m_arrPolicies = new List<Policy>();
            m_bLoadedPolicies = false;
            m_oConnection = oConnection;
        }

        public Connection Connection
        {
            get { return m_oConnection; }
        }

        public uint ID
        {
            get { return m_nID; }
        }

        public uint ReposID
        {
            get { return m_nReposID; }
        }

        public uint StreamID
        {
            get { return m_nStreamID; }
        }

        public uint UserID
        {
            get { return m_nUserID; }
        }

        public string Path
        {
            get { return m_strPath; }
        }

        public string Name
        {
            get { return m_strName; }
        }

        public string Description
        {
            get { return m_strDescription; }
        }

        /// <summary>
        /// Each read makes a new Policies wrapper, but all of them read this set's one cached list.
        /// </summary>
        public Policies Policies
        {
            get
            {
                return new Policies(this);
            }
        }

        /// <summary>
        /// Loads on first read and returns the same list afterwards, with no refresh and no
        /// locking.
        /// </summary>
        internal protected List<Policy> PolicyArray
        {
            get
            {
                if (!m_bLoadedPolicies)
                    LoadPolicies();

                return m_arrPolicies;
            }
        }

        /// <summary>
        /// Reads every policy of this set through the SDK's first/next cursor, with nContext
        /// carrying the position between calls. The loop stops at the first result that is not
        /// pcmSuccess, and errors are checked only after the first call and after the loop.
        /// </summary>
        void LoadPolicies()
        {

            SDK.TPolicy tPolicy = new SDK.TPolicy();
            SDK.TPCMReturnCode tRet;
            // Cursor position owned by the SDK; it must start at 0 and be passed back unchanged to
            // each next call.
            uint nContext = 0;

            // A load that threw part way starts again from an empty list.
            m_arrPolicies.Clear();
            tRet = SDK.PCM_GetFirstPolicy(m_oConnection.Handle, ID, ref tPolicy, ref nContext);
            m_oConnection.HandleExceptions();

            while (tRet == SDK.TPCMReturnCode.pcmSuccess)
            {
                m_arrPolicies.Add(new Policy(tPolicy.strName,
                                                              tPolicy.strDescription,
                                                              tPolicy.strDefault,
                                                              tPolicy.bDefault));
                tRet = SDK.PCM_GetNextPolicy(m_oConnection.Handle, ID, ref tPolicy, ref nContext);
            }
            m_oConnection.HandleExceptions();

            // Set only at the end, so if HandleExceptions throws, the next PolicyArray read tries
            // the whole load again.
            m_bLoadedPolicies = true;
        }
    }

    /// <summary>
    /// Collection of PolicySets
    /// </summary>
    public class PolicySets : System.Collections.ICollection
    {
        Connection m_oConnection;

        public PolicySets(Connection oConnect)
        {
            m_oConnection = oConnect;
        }

        /// <summary>
        /// Queried from the SDK on each read; nothing is cached, and the return code is not
        /// checked.
        /// </summary>
        public int Count
        {
            get
            {
                uint count = 0;
                SDK.PCM_GetPolicySetCount(m_oConnection.Handle, ref count);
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

        /// <summary>
        /// Returns null when the SDK result is not pcmSuccess. Each call makes a new PolicySet, so each
        /// instance loads its own policies.
        /// </summary>
        public PolicySet GetPolicySet(uint nID)
        {
            SDK.TPolicySet tPolicySet = new SDK.TPolicySet();
            // Unlike the cursor calls, the ID goes in as the last argument and the struct is
            // filled by reference.
            SDK.TPCMReturnCode tResult = SDK.PCM_GetPolicySet(m_oConnection.Handle, ref tPolicySet, nID);
            m_oConnection.HandleExceptions();
            if (tResult == SDK.TPCMReturnCode.pcmSuccess)
            {
                return new PolicySet(tPolicySet.nID,
                                                                    tPolicySet.nReposID,
                                                                    tPolicySet.nStreamID,
                                                                    tPolicySet.nUserID,
                                                                    tPolicySet.strPath,
                                                                    tPolicySet.strName,
                                                                    tPolicySet.strDescription,
                                                                    m_oConnection);
            }

            return null;
        }

        /// <summary>
        /// Find specified PolicySet
        /// </summary>
        public PolicySet this[uint nID]
        {
            get { return GetPolicySet(nID); }
        }

        /// <summary>
        /// Each call starts a fresh cursor on the connection, so two enumerations never share a
        /// position.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return new PolicySetEnum(m_oConnection);
        }
    }
}
