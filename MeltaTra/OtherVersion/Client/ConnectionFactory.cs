using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SDK = MeltaTra.SDK.SDK;

namespace MeltaTra.Client
{
	/// <summary>
	/// Static factory class to retrieve the CM DMS Connections
	/// </summary>
	public class ConnectionFactory : ICollection
	{
		/// <summary>
		/// Create a new connection factory
		/// </summary>
		public ConnectionFactory()
		{
		}

		/// <summary>
		/// The number of connections
		/// </summary>
		public int Count { get { return LoadConnections(); } }

		/// <summary>
		/// Array of connections
		/// </summary>
		/// <param name="array">Array to fill</param>
		/// <param name="index">Index to start at</param>
		public void CopyTo(Array array, int index)
		{
		}

		/// <summary>
		/// Return whether this is synchronized
		/// </summary>
		public bool IsSynchronized { get { return false; } }

		/// <summary>
		/// Returns the sync object
		/// </summary>
		public object SyncRoot { get { return s_arrConnections; } }

		/// <summary>
		/// Returns the connection enumerator, over a copy taken under the lock, so a Refresh or
		/// Shutdown on another thread does not break the walk
		/// </summary>
		/// <returns>The enumerator</returns>
		public IEnumerator GetEnumerator() { LoadConnections(); lock (s_arrConnections) { return new List<Connection>(s_arrConnections).GetEnumerator(); } }

		/// <summary>
		/// The connection factory for all connections in the system
		/// </summary>
		static public ConnectionFactory All { get { return new ConnectionFactory(); } }

		/// <summary>
		/// Unload and forget all connections
		/// </summary>
		static public void Shutdown()
		{
			// The static connection list doubles as the lock object for every static member, so it
			// must never be replaced.
			lock (s_arrConnections)
			{
				if (s_bLoadedConnections)
				{
					foreach (Connection cnnCurrent in s_arrConnections)
					{
						// Each connection is disposed before the list is cleared. The next access
						// then loads fresh connections from the SDK.
						cnnCurrent.Dispose();
					}
					s_arrConnections.Clear();
					s_bLoadedConnections = false;
				}
			}
		}

		/// <summary>
		/// Refreshes the connections
		/// </summary>
		static public void Refresh()
		{
			// A refresh is just an unload; reloading happens lazily on the next access.
			Shutdown();
		}

		/// <summary>
		/// Refreshes the repositories of all connections
		/// </summary>
		static public void RefreshRepositories()
		{
			foreach (Connection cnnCurrent in All)
			{
				foreach (Repository repCurrent in cnnCurrent.Repositories)
				{
					repCurrent.Refresh();
				}
			}
		}

		/// <summary>
		/// Return the default connection
		/// </summary>
		static public Connection Default
		{
			get
			{
				Connection cnnReturn = null;
				LoadConnections();
				lock (s_arrConnections)
				{
					foreach (Connection cnnCurrent in s_arrConnections)
					{
						if (cnnCurrent.IsDefault)
						{
							cnnReturn = cnnCurrent;
							break;
						}
					}
					// With no connection marked default, the first loaded one is used. The result
					// is null only when no connections exist.
					if (cnnReturn == null && s_arrConnections.Count > 0) { cnnReturn = s_arrConnections[0]; }
				}
				return cnnReturn;
			}
		}

		/// <summary>
		/// Retrieves a connection by its identitfier
		/// </summary>
		/// <param name="nId">The connection identifier</param>
		/// <returns>The connection or NULL if not found</returns>
		static public Connection ById(uint nId)
		{
			LoadConnections();
			lock (s_arrConnections)
			{
				foreach (Connection cnnCurrent in s_arrConnections)
				{
					if (cnnCurrent.Id == nId)
					{
						return cnnCurrent;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns a connection by the server name
		/// </summary>
		/// <param name="strServer">The server</param>
		/// <returns>The connection or NULL if not found</returns>
		static public Connection ByServer(string strServer)
		{
			LoadConnections();
			lock (s_arrConnections)
			{
				foreach (Connection cnnCurrent in s_arrConnections)
				{
					// The comparison is ordinal and case-sensitive, and a connection whose Server
					// is null throws here.
					if (cnnCurrent.Server.Equals(strServer))
					{
						return cnnCurrent;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The workspace managing a specified path
		/// </summary>
		/// <param name="strPath">The path</param>
		/// <returns>The workspace or NULL if not found</returns>
		static public Workspace WorkspaceForPath(string strPath)
		{
			// Connections, repositories and workspaces are walked in load order, and the first
			// workspace that manages the path wins.
			foreach (Connection cnnCurrent in All)
			{
				foreach (Repository repCurrent in cnnCurrent.Repositories)
				{
					foreach (Workspace wksCurrent in repCurrent.Workspaces)
					{
						if (wksCurrent.ManagesPath(strPath))
						{
							return wksCurrent;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The workspace with the specified identity value
		/// </summary>
		/// <param name="nIdentity">The identity</param>
		/// <returns>The workspace</returns>
		static public Workspace WorkspaceForID(uint nIdentity)
		{
			foreach (Connection cnnCurrent in All)
			{
				foreach (Repository repCurrent in cnnCurrent.Repositories)
				{
					foreach (Workspace wksCurrent in repCurrent.Workspaces)
					{
						if (wksCurrent.Identity == nIdentity)
						{
							return wksCurrent;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Load the connections
		/// </summary>
		/// <returns>The count of connections</returns>
		static private int LoadConnections()
		{
			lock (s_arrConnections)
			{
				// Runs before the first native call so that the DLL search path is set before the
				// client library is resolved; it is checked once per process, even when
				// connections are reloaded.
				CheckForX86onX64();
				// Connections are enumerated from the SDK only once, until Shutdown clears the
				// list and the flag. Every lookup calls this first, so the list fills lazily on
				// first use.
				if (!s_bLoadedConnections)
				{
					UInt32 nConnID = 0;
					SDK.TPCMReturnCode rcValue = SDK.PCM_GetFirstConnection(ref nConnID);
					// Enumeration stops at the first return code other than OK. That covers both
					// the end of the list and any failure, so an error yields a partial or empty
					// list.
					while (rcValue == SDK.TPCMReturnCode.PCMRET_OK)
					{
						Connection cnnCreate = new Connection(nConnID);
						s_arrConnections.Add(cnnCreate);
						rcValue = SDK.PCM_GetNextConnection(ref nConnID);
					}
					s_bLoadedConnections = true;
				}
				return s_arrConnections.Count;
			}
		}

		/// <summary>
		/// Set up environment variables for 32 / 64 bit
		/// </summary>
		static internal void CheckForX86onX64()
		{
			lock (s_arrConnections)
			{
				if (!s_bCheckedForX86onX64)
				{
					s_bCheckedForX86onX64 = true;
					// A pointer size of 4 means a 32-bit process. A 64-bit process skips this and
					// uses the default DLL search order.
					if (IntPtr.Size == 4)
					{
						// 32 bit app
						string strW6432 = Environment.GetEnvironmentVariable("ProgramW6432");
						if (strW6432 == null)
						{
							strW6432 = String.Empty;
						}
						// ProgramW6432 is set only on 64-bit Windows, so a non-empty value marks a
						// 32-bit process there. Treating null as empty lets 32-bit Windows skip
						// the redirect.
						if (strW6432.Length > 0)
						{
							// On an x64 machine
							string strInstallPath = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), "meltatra\\client");
							if ((Directory.Exists(strInstallPath)))
							{
								// Points the native loader at the 32-bit client folder under
								// Program Files (x86). The folder is used only if it exists, and
								// the result is not checked.
								SetDllDirectory(strInstallPath);
							}
						}
					}
				}
			}
		}

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Winapi)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool SetDllDirectory(string lpPathName);

		static private bool s_bCheckedForX86onX64 = false;
		static private List<Connection> s_arrConnections = new List<Connection>();
		static private bool s_bLoadedConnections = false;
	}
}
