/*
 * Keeps one process-wide list of connections read from the native client library, loaded on first
 * use and emptied by Shutdown. Lookups call LoadConnections first, which under the list's lock
 * checks once for a 32-bit process on 64-bit Windows and then walks PCM_GetFirstConnection and
 * PCM_GetNextConnection into Connection objects. Instances hold no state: All returns a new one
 * whose Count and enumeration go to the shared list. The workspace lookups walk every connection,
 * its repositories and their workspaces, and return the first match.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections;

namespace MeltaTra.Client
{
    public class ConnectionFactory : ICollection, IEnumerable
    {
        /// <summary>
        /// SetDllDirectory adds a folder to the process's DLL search path, so DLLs loaded later by
        /// name are also looked for there.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Set under the lock the first time CheckForX86onX64 runs, so the check runs only once per
        /// process.
        /// </summary>
        private static bool s_bCheckedForX86onX64 = false;

        public ConnectionFactory()
        {
            
        }

        /// <summary>
        /// Reading Count loads the list if needed, and then returns the size of the shared list.
        /// </summary>
        public int Count
        {
            get
            {
                return LoadConnections();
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
                // This is the same list object that every static member locks on.
                return s_arrConnections;
            }
        }

        /// <summary>
        /// The enumerator walks a copy of the shared list taken under the lock, so a Shutdown or
        /// Refresh during that loop does not change what it walks.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            LoadConnections();
            lock (s_arrConnections)
            {
                return new List<Connection>(s_arrConnections).GetEnumerator();
            }
        }

        public static ConnectionFactory All
        {
            get
            {
                // A new instance each time; it holds nothing of its own, because all of its
                // members read the static list.
                return new ConnectionFactory();
            }
        }

        public static void Shutdown()
        {
            // Each connection is disposed before the list is cleared. Resetting the flag makes the
            // next lookup read the connections from the native library again.
            lock (s_arrConnections)
            {
                if (s_bLoadedConnections)
                {
                    foreach (Connection oConnection in s_arrConnections)
                    {
                        oConnection.Dispose();
                    }
                    s_arrConnections.Clear();
                    s_bLoadedConnections = false;
                }
            }
        }

        public static void Refresh()
        {
            // Only drops the connections; they are loaded again on the next lookup.
            Shutdown();
        }

        public static void RefreshRepositories()
        {
            foreach (Connection oConnection in ConnectionFactory.All)
            {
                foreach (Repository oRepos in oConnection.Repositories)
                {
                    oRepos.Refresh();
                }
            }
        }

        public static Connection Default
        {
            get
            {
                LoadConnections();
                lock (s_arrConnections)
                {
                    // Returns the connection flagged IsDefault if there is one, otherwise the
                    // first loaded connection, and null when none was loaded.
                    foreach (Connection oConnection in s_arrConnections)
                    {
                        if (oConnection.IsDefault)
                        {
                            return oConnection;
                        }
                    }
                    if (s_arrConnections.Count > 0)
                        return s_arrConnections[0];
                }
                return null;
            }
        }

        public static Connection ById(uint nId)
        {
            LoadConnections();
            lock (s_arrConnections)
            {
                foreach (Connection oConnection in s_arrConnections)
                {
                    if (oConnection.Id == nId)
                    {
                        return oConnection;
                    }
                }
            }
            return null;
        }

        public static Connection ByServer(string strServer)
        {
            LoadConnections();
            lock (s_arrConnections)
            {
                foreach (Connection oConnection in s_arrConnections)
                {
                    if (oConnection.Server.Equals(strServer))
                    {
                        return oConnection;
                    }
                }
            }
            return null;
        }

        public static Workspace WorkspaceForPath(string strPath)
        {
            foreach (Connection oConnection in ConnectionFactory.All)
            {
                foreach (Repository oRepos in oConnection.Repositories)
                {
                    foreach (Workspace oWS in oRepos.Workspaces)
                    {
                        // The first workspace found, in connection, repository and workspace
                        // order, whose ManagesPath returns true wins.
                        if (oWS.ManagesPath(strPath))
                            return oWS;
                    }
                }
            }

            return null;
        }

        public static Workspace WorkspaceForID(uint nIdentity)
        {
            foreach (Connection oConnection in ConnectionFactory.All)
            {
                foreach (Repository oRepos in oConnection.Repositories)
                {
                    foreach(Workspace oWS in oRepos.Workspaces)
                    {
                        if (oWS.Identity == nIdentity)
                            return oWS;
                    }
                }
            }

            return null;
        }

        private static int LoadConnections()
        {
            // Loading runs under the lock, so two threads cannot both walk the native list and add
            // each connection twice.
            lock (s_arrConnections)
            {
                CheckForX86onX64();
                if (!s_bLoadedConnections)
                {
                    UInt32 nConnHandle = 0;
                    // The handle goes by ref: the first call fills it and each
                    // PCM_GetNextConnection advances it. Any return code other than pcmSuccess
                    // ends the walk, and the loaded flag is set even when no connection was found.
                    SDK.TPCMReturnCode iRet = SDK.PCM_GetFirstConnection(ref nConnHandle);
                    while (iRet == SDK.TPCMReturnCode.pcmSuccess)
                    {
                        Connection oConnection = new Connection(nConnHandle);
                        s_arrConnections.Add(oConnection);
                        iRet = SDK.PCM_GetNextConnection(ref nConnHandle);
                    }
                    s_bLoadedConnections = true;
                }

                return s_arrConnections.Count;
            }
        }

        internal static void CheckForX86onX64()
        {
            // Monitor locks are reentrant, so taking the lock again here while LoadConnections
            // already holds it does not block.
            lock (s_arrConnections)
            {
                if (!s_bCheckedForX86onX64)
                {
                    s_bCheckedForX86onX64 = true;

                    // Only a process with 4-byte pointers needs this step. ProgramW6432 is set
                    // when such a process runs on 64-bit Windows, so a missing or empty value
                    // skips it.
                    if (IntPtr.Size == 4)
                    {
                        string strW6432 = Environment.GetEnvironmentVariable("ProgramW6432");
                        if (strW6432 == null)
                            strW6432 = String.Empty;
                        if (strW6432.Length > 0)
                        {
                            string strProgFilesX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                            // The folder under Program Files (x86) is added to the search path
                            // only when it exists.
                            string strInstallPath = System.IO.Path.Combine(strProgFilesX86, "meltatra\\client");
                            if (System.IO.Directory.Exists(strInstallPath))
                            {
                                SetDllDirectory(strInstallPath);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Doubles as the lock object of every static member, and is assigned only here.
        /// </summary>
        private static List<Connection> s_arrConnections = new List<Connection>();
        /// <summary>
        /// False until the first complete load, and false again after Shutdown.
        /// </summary>
        private static bool s_bLoadedConnections = false;
    }
}
