/*
 * Models the repository's stream tree. Stream wraps one stream record owned by a Repository, and
 * Streams is a view over Repository.StreamArray, either whole or narrowed to the children of one
 * parent ID. Lookups walk that cached array instead of querying the server, so code that creates
 * streams must refresh the repository before looking them up, as CreateNew does. Paths are
 * slash-separated stream names from the root, resolved one segment at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
 
namespace MeltaTra.Client
{
	public class Stream
	{
		public uint Id { get { return m_nId; } }
		public uint ParentId { get { return m_nParentId; } }
		public string Name { get { return m_strName; } }
		public string Description { get { return m_strDescription; } }
		
		/// <summary>
		/// Builds a new StreamFolder on each access, with the empty path; neither this nor
		/// FolderByPath checks that the folder exists.
		/// </summary>
		public StreamFolder RootFolder { get { return (new StreamFolder(this, "")); } }
		public StreamFolder FolderByPath(string strPath) { return (new StreamFolder(this, strPath)); }
		/// <summary>
		/// HandleExceptions runs before the return code is examined; any code other than pcmSuccess
		/// gives null.
		/// </summary>
		public StreamFile FileByPath(string strPath)
		{
			SDK.TPCMReturnCode tRetCode;
			SDK.TPCMStreamFile tStreamFile = new SDK.TPCMStreamFile();
			tRetCode = SDK.PCM_GetStreamFile(Repository.Connection.Handle, Repository.Id, this.Id, strPath, ref tStreamFile);
			Repository.Connection.HandleExceptions();
			if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
				return (new StreamFile(this, strPath, tStreamFile));
			else
				return (null);
		}

		public uint RootFolderId { get { return m_nRootFolderId; } }
		public bool IsFolder { get { return m_bIsFolder; } }
		public uint LastParentRefNo { get { return m_nLastParentRefNo; } }
		public uint LockUserId { get { return m_nLockUserId; } }
		public string StreamPath { get { return m_strStreamPath; } }

		public Repository Repository { get { return (m_oRepository); } }

		public Changesets SubmittedChangesets { get { return new Changesets(this); } }	
		/// <summary>
		/// Returns a changeset only when exactly one has the given name; zero or several give null.
		/// The foreach returns its first item, which pulls the single element out of the
		/// enumerable.
		/// </summary>
		public Changeset SubmittedChangeset(string strChangeName)
		{
			Changesets oChanges = new Changesets(this, strChangeName);
			if (oChanges.Count == 1)
				foreach (Changeset oChange in oChanges)
					return (oChange);
			return null;
		}

		public CustomProperties CustomProperties { get { return (new CustomProperties(Repository.Connection, Repository.Id, this.Id)); } }

		/// <summary>
		/// The connection lock spans the create, the error handling and the workspace refresh, so
		/// other threads locking the same connection cannot interleave. RefreshWorkspaces runs even
		/// when creation fails.
		/// </summary>
		public bool CreateWorkspace(string strStreamFolder, string strOSRootPath, string strFriendlyName) 
		{
			SDK.TPCMReturnCode tRetCode;
			lock(this.Repository.Connection)
			{
				tRetCode = SDK.TPCMReturnCode.pcmSuccess;
				tRetCode = SDK.PCM_CreateClientWorkspace(m_oRepository.Connection.Handle, m_oRepository.Id, m_nId, strStreamFolder, strOSRootPath, strFriendlyName);
				m_oRepository.Connection.HandleExceptions();
				m_oRepository.RefreshWorkspaces();
				return (tRetCode == SDK.TPCMReturnCode.pcmSuccess);
			}
		}

		public bool CreateWorkspace(string strStreamFolder, string strOSRootPath, string strFriendlyName, bool bDownloadAllRevisions, bool bStoreDatabaseInHomeDir, bool bMakeFilesReadOnly) 
		{
			SDK.TPCMReturnCode tRetCode;
			lock(this.Repository.Connection)
			{
				tRetCode = SDK.TPCMReturnCode.pcmSuccess;
				// The first of the four flags is always passed as true. Only the last three are under the
				// caller's control.
				tRetCode = SDK.PCM_CreateClientWorkspaceAdvanced(m_oRepository.Connection.Handle, m_oRepository.Id, m_nId, strStreamFolder, strOSRootPath, strFriendlyName,
					true, bDownloadAllRevisions, bStoreDatabaseInHomeDir, bMakeFilesReadOnly);
				m_oRepository.Connection.HandleExceptions();
				m_oRepository.RefreshWorkspaces();
				return (tRetCode == SDK.TPCMReturnCode.pcmSuccess);
			}
		}

		/// <summary>
		/// Resolved lazily on first access. The SDK maps the stream to a project ID, and 0 leaves
		/// the result null. The flag is set either way, so a stream without a project is not
		/// queried again, and the result is never refreshed.
		/// </summary>
		public ProjectItem ProjectItem
		{
			get
			{
				if (!m_bLookedForStreamData)
				{
					uint nProjID = SDK.PCM_GetStreamTypeIDFromStreamID(Repository.Connection.Handle, Repository.Id, m_nId) ;
					Repository.Connection.HandleExceptions();

					if (nProjID != 0)
						m_oProjectItem = Repository.Projects.ById(nProjID) ;
					m_bLookedForStreamData = true;
				}
				return(m_oProjectItem);
			}
		}

		internal Stream(uint nId, uint nParentId, string strName, string strDescription, uint nRootFolderId, bool bIsFolder, uint nLastParentRefNo, uint nLockUserId, string strStreamPath, 
			Repository oRepos)
		{
			m_nId                 = nId;
			m_nParentId           = nParentId;
			m_strName             = strName;
			m_strDescription      = strDescription;
			m_nRootFolderId       = nRootFolderId;
			m_bIsFolder           = bIsFolder;
			m_nLastParentRefNo    = nLastParentRefNo;
			m_nLockUserId         = nLockUserId;
			m_strStreamPath       = strStreamPath;
			m_oRepository         = oRepos;
		}

		private uint m_nId;
		private uint m_nParentId;
		private string m_strName;
		private string m_strDescription;
		private uint m_nRootFolderId;
		private bool m_bIsFolder;
		private uint m_nLastParentRefNo;
		private uint m_nLockUserId;
		private string m_strStreamPath;

		private Repository m_oRepository;
		private ProjectItem m_oProjectItem;
		private bool m_bLookedForStreamData;

	}

	public class Streams : IEnumerable
	{
		protected internal Streams(Repository oRepos)
		{
			m_oRepository = oRepos;
			m_nParentId = 0;
			m_bFilter = false;
		}

		/// <summary>
		/// Filtered view: only streams whose ParentId equals nParentId are visible.
		/// </summary>
		protected internal Streams(Repository oRepos, uint nParentId)
		{
			m_oRepository = oRepos;
			m_nParentId = nParentId;
			m_bFilter = true;
		}

		/// <summary>
		/// A null parent, base stream or base changeset is passed to the SDK as 0. The result is
		/// null if the SDK reports anything but success, or if the new stream cannot then be found
		/// by path.
		/// </summary>
		public Stream CreateNew(Stream parent, Stream basestream, Changeset basechange, string name, string description)
		{
			SDK.TPCMReturnCode tRetCode;
			lock(m_oRepository.Connection)
			{
				tRetCode = SDK.PCM_CreateStream(m_oRepository.Connection.Handle, m_oRepository.Id, (parent != null ? parent.Id : 0), name, description, (basestream != null ? basestream.Id : 0), (basechange != null ? basechange.RefNo : 0));
				m_oRepository.Connection.HandleExceptions();
				if (tRetCode == SDK.TPCMReturnCode.pcmSuccess)
				{
					// The new stream's path is built by hand, e.g. parent "main/dev" plus name
					// "fix" gives "main/dev/fix". The refresh must come first because ByPath only
					// searches the cached stream list; the path is from the root, so it is looked
					// up in the repository's unfiltered view.
					string childpath = (parent != null ? parent.StreamPath + "/" : String.Empty) + name;

					m_oRepository.RefreshStreams();
					return (m_oRepository.Streams.ByPath(childpath)); 
				}
				else
				{
					return null;
				}
			}
		}
		
		/// <summary>
		/// Counts by enumerating. In the filtered case GetEnumerator already yields only matching
		/// children, so the extra ParentId test keeps every item.
		/// </summary>
		public int Count
		{
			get
			{
				uint nCount = 0;
				if (m_bFilter)
				{
					foreach (Stream oStream in this)
						if (oStream.ParentId == m_nParentId)
							++nCount;
				}
				else
				{
					foreach (Stream oStream in this)
						++nCount;
				}
				return ((int)nCount);
			}
		}

		/// <summary>
		/// Linear search of this view, so a filtered view finds only direct children of its parent.
		/// </summary>
		public Stream ById(uint nId)
		{
			if (m_bFilter)
			{
				foreach (Stream oStream in this)
				{
					if (oStream.ParentId == m_nParentId)
						if (oStream.Id == nId)
							return oStream;
				}
			}
			else
			{
				foreach (Stream oStream in this)
					if (oStream.Id == nId)
						return oStream;
			}
			return null;
		}

		/// <summary>
		/// Changes this object rather than returning a new view, so every later Count, ById or
		/// ByPath call on it is filtered to nParentID.
		/// </summary>
		public Streams ForParent(uint nParentID)
		{
			m_nParentId = nParentID;
			m_bFilter = true;
			return(this);
		}

		/// <summary>
		/// For "main/dev/fix", finds "main" among the visible streams, then recurses on "dev/fix"
		/// in a view of main's children, until a segment without a slash is matched by name. The
		/// first name match wins. A leading slash makes IndexOf return 0, which takes the else
		/// branch and compares the whole string as a name.
		/// </summary>
		public Stream ByPath(string strPath)
		{
			int nSlashPos = strPath.IndexOf("/");
			if (nSlashPos > 0)
			{
				string name = strPath.Substring(0,nSlashPos);
				string remainder = strPath.Substring(nSlashPos+1);
				foreach (Stream oStream in this)
				{
					if ((!m_bFilter) || (oStream.ParentId == m_nParentId))
					{
						if (oStream.Name == name)
						{
							return new Streams(m_oRepository, oStream.Id).ByPath(remainder);
						}
					}
				}
			}
			else
			{
				foreach (Stream oStream in this)
				{
					if ((!m_bFilter) || (oStream.ParentId == m_nParentId))
						if (oStream.Name == strPath)
							return oStream;
				}
			}
			return null;
		}

		public Stream this[string strPath]
		{
			get { return(ByPath(strPath)); }
		}

		/// <summary>
		/// Filtered views build a new list on every call; unfiltered views enumerate the
		/// repository's array directly.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			if (m_bFilter)
			{
				List<Stream> oFiltered = new List<Stream>();
				foreach (Stream oStream in m_oRepository.StreamArray)
				{
					if (oStream.ParentId == m_nParentId)
					{
						oFiltered.Add(oStream);
					}
				}
				return (oFiltered.GetEnumerator());
			}
			else
				return (m_oRepository.StreamArray.GetEnumerator());
		}

		private Repository m_oRepository;
		private uint m_nParentId;
		/// <summary>
		/// When false, m_nParentId is ignored and every stream is visible.
		/// </summary>
		private bool m_bFilter;
	}
}
