/*
 * Workspaces is a view over the repository's cached WorkspaceArray. Workspace wraps one SDK
 * workspace record and releases its native handle in the finalizer. Through the SDK, Workspace
 * resolves folders and files, lists change sets, updates, synchronises, checks and deletes the
 * workspace, and starts WorkspaceTxn transactions on its handle. Each SDK call is followed by the
 * connection's HandleExceptions, and a successful Delete refreshes the repository's workspace
 * cache.
 */
using System;
using System.Collections;
 
namespace MeltaTra.Client
{
	public class Workspaces : IEnumerable
	{
		protected internal Workspaces(Repository oRepos)
		{
			m_oRepos = oRepos;
		}

		public IEnumerator GetEnumerator()
		{
			return (m_oRepos.WorkspaceArray.GetEnumerator());
		}

		public int Count
		{
			get
			{
				return (m_oRepos.WorkspaceArray.Count);
			}
		}
		
		private Repository m_oRepos;
	}

	public class Workspace
	{
		
		internal Workspace(Repository oRepos, SDK.TWorkspace tWorkspace)
		{
			m_oRepository = oRepos;
			m_tWorkspace = tWorkspace;
		}
		
		/// <summary>
		/// The handle is released only on garbage collection, since Workspace has no Dispose.
		/// </summary>
		~Workspace()
		{
			SDK.PCM_ReleaseWorkspace(m_tWorkspace.tHandle);
		}
		
		public uint Identity { get { return (m_tWorkspace.nId); } }
		public string Path { get { return (m_tWorkspace.strPath); } }
		public string FriendlyPath { get { return (m_tWorkspace.strFriendlyPath); } }
		public Repository Repository { get { return (m_oRepository); } }
		/// <summary>
		/// Looked up by ID in the repository's stream view on every access; null if no stream there
		/// has the ID.
		/// </summary>
		public Stream Stream { get { return (m_oRepository.Streams.ById(m_tWorkspace.nStreamID)); } }
		/// <summary>
		/// Same lookup as Folder with the empty path.
		/// </summary>
		public WSFolder RootFolder
		{
			get
			{
				SDK.TWSFolderInfo tFolderInfo = new SDK.TWSFolderInfo();

				SDK.TPCMReturnCode tRetCode = SDK.PCM_GetWSFolder(Handle, "", SDK.TPCMWSPathType.pcmPathTypeFolderOnly, ref tFolderInfo);
				this.Repository.Connection.HandleExceptions();
				if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
					return (new WSFolder(this, tFolderInfo));
				else
					return (null);
			} // get
		} // RootFolder

		public WSFolder Folder(string strPath)
		{
			SDK.TWSFolderInfo tFolderInfo = new SDK.TWSFolderInfo();

			SDK.TPCMReturnCode tRetCode = SDK.PCM_GetWSFolder(Handle, strPath, SDK.TPCMWSPathType.pcmPathTypeFolderOnly, ref tFolderInfo);
			this.Repository.Connection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
				return (new WSFolder(this, tFolderInfo));
			else
				return (null);
		} // Folder

		public WSFile File(string strPath)
		{
			// The file's folder is looked up first and its native handle scopes the query for the
			// file name, then is released; a failed folder lookup gives null.
			WSFolder oFolder = Folder(System.IO.Path.GetDirectoryName(strPath)); // this does most of the work...
			if (oFolder == null)
				return (null);

			// E.g. "src/app/main.c" splits into the folder "src/app" and the name "main.c".
			SDK.TWSFileInfo tFileInfo = new SDK.TWSFileInfo();
			SDK.TPCMReturnCode tRetCode = SDK.PCM_GetWSFolderFile(oFolder.m_tFolderInfo.ptHandle, System.IO.Path.GetFileName(strPath), ref tFileInfo);
			// Disposing before HandleExceptions releases the folder handle even if that call
			// throws.
			oFolder.Dispose();
			this.Repository.Connection.HandleExceptions();

			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
				return (new WSFile(this, tFileInfo));
			else
				return (null);
		}

		public Changesets LocalChangesets { get { return (new Changesets(this, SDK.TPCMWSChangesType.pcmWSLocalChanges)); } }
		public Changesets IntegratedChangesets { get { return (new Changesets(this, SDK.TPCMWSChangesType.pcmWSIntegChanges)); } }
		
		/// <summary>
		/// pcmSuccess gives true, pcmNotControlled gives false, and any other code throws
		/// EClientError.
		/// </summary>
		public bool ManagesPath(string strPath)
		{
			SDK.TPCMReturnCode tRetCode = SDK.PCM_DoesWSManagePath(Handle, strPath);
			this.Repository.Connection.HandleExceptions();
			switch (tRetCode)
			{
				case SDK.TPCMReturnCode.pcmSuccess:
					return (true);
				case SDK.TPCMReturnCode.pcmNotControlled:
					return (false);
				default:
					throw (new EClientError("Invalid workspace"));
			}
		}

		/// <summary>
		/// The raw code also comes back through tRetCode, so callers can tell why the update
		/// failed.
		/// </summary>
		public bool UpdateToLatest(out SDK.TPCMReturnCode tRetCode)
		{
			tRetCode = SDK.PCM_WSUpdateToLatest(Handle);
			this.Repository.Connection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
				return (true);
			else
				return (false);
		}

		public bool Synchronise(string strChangeID)
		{
			SDK.TPCMReturnCode tRetCode = SDK.PCM_WSSynchronise(Handle, strChangeID);
			this.Repository.Connection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
				return (true);
			else
				return (false);
		}

		/// <summary>
		/// The transaction is disposed, releasing its handle, before HandleExceptions runs; it is
		/// never committed.
		/// </summary>
		public bool CheckConsistency()
		{
			SDK.TPCMReturnCode tRetCode;
			// The check runs on a transaction of this workspace.
			using (WorkspaceTxn oTxn = BeginTransaction())
				tRetCode = SDK.PCM_CheckConsistency(oTxn.Handle);
			this.Repository.Connection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
				return (true);
			else
				return (false);
		}

		/// <summary>
		/// On success the repository's workspace list is refreshed; this object keeps its handle
		/// until it is finalized.
		/// </summary>
		public bool Delete(bool bDeleteFiles, bool bDeleteParentFolders)
		{
			SDK.TPCMReturnCode tRetCode = SDK.PCM_WSDelete(Handle, bDeleteFiles, bDeleteParentFolders);
			this.Repository.Connection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
			{
				m_oRepository.RefreshWorkspaces();
				return (true);
			}
			else
				return (false);
		}

		/// <summary>
		/// Each call creates a separate native transaction. Disposing it, e.g. with using, releases
		/// it without waiting for finalization.
		/// </summary>
		public WorkspaceTxn BeginTransaction()
		{
			return new WorkspaceTxn(this);
		}

		public IntPtr Handle { get { return (m_tWorkspace.tHandle); } }

		private Repository m_oRepository;
		private SDK.TWorkspace m_tWorkspace;

	}

}
