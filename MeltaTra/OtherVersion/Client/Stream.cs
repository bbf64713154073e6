/*
 * Stream keeps one stream's fixed row data plus its owning Repository, and builds folders, files,
 * changesets and custom properties on demand from its Id and the repository connection. Streams is
 * a view over Repository.StreamArray that holds either every stream or only those with a given
 * ParentId. ByPath resolves slash-separated names by building a nested filtered Streams for each
 * segment. Calls that change repository state lock the Connection object, call the SDK, call
 * HandleExceptions, and then refresh the repository's cached list, in that order.
 */
using System;

namespace MeltaTra.Client
{
public class Stream
{
	private UInt32 m_nId, m_nParentId;
	private string m_strName, m_strDescription;
	private UInt32 m_nRootFolderId;
	private bool m_bIsFolder;
	private UInt32 m_nLastParentRefNo;
	private UInt32 m_nLockUserId;
	private string m_strStreamPath;
	private Repository m_oRepository;
	private ProjectItem m_oProjectItem;
	/// <summary>
	/// This flag caches the ProjectItem lookup, so the SDK is queried at most once per Stream
	/// object. A null result is cached too and is not retried.
	/// </summary>
	bool m_bLookedForStreamData = false;

	internal Stream(UInt32 nId, UInt32 nParentId, string strName, string strDescription, UInt32 nRootFolderId, bool bIsFolder, UInt32 nLastParentRefNo, UInt32 nLockUserId, string strStreamPath, Repository oRepos)
	{
		m_nId = nId;
		m_nParentId = nParentId;
		m_strName = strName;
		m_strDescription = strDescription;
		m_nRootFolderId = nRootFolderId;
		m_bIsFolder = bIsFolder;
		m_nLastParentRefNo = nLastParentRefNo;
		m_nLockUserId = nLockUserId;
		m_strStreamPath = strStreamPath;

		m_oRepository = oRepos;
	}

	public Repository Repository
	{
		get
		{
			return m_oRepository;
		}
	}

	// Stream properties
	public UInt32 Id
	{
		get
		{
			return m_nId;
		}
	}

	public UInt32 ParentId
	{
		get
		{
			return m_nParentId;
		}
	}

	public string Name
	{
		get
		{
			return m_strName;
		}
	}

	public string Description
	{
		get
		{
			return m_strDescription;
		}
	}
	
	/// <summary>
	/// Each read builds a new StreamFolder; nothing is cached on the Stream.
	/// </summary>
	public StreamFolder RootFolder
	{
		get
		{
			return new StreamFolder(this, "");
		}
	}

	public StreamFolder FolderByPath(string strPath)
	{
		return new StreamFolder(this, strPath);
	}

	/// <summary>
	/// HandleExceptions runs before the return code is checked. Any code other than pcmSuccess then
	/// yields null rather than a StreamFile.
	/// </summary>
	public StreamFile FileByPath(string strPath)
	{
		SDK.TPCMReturnCode nRet;
		SDK.TPCMStreamFile tStreamFile = new SDK.TPCMStreamFile();

		nRet = SDK.PCM_GetStreamFile(this.Repository.Connection.Handle, this.Repository.Id, this.Id, strPath, ref tStreamFile);

		this.Repository.Connection.HandleExceptions();

		if (nRet == SDK.TPCMReturnCode.pcmSuccess)
			return new StreamFile(this, strPath, tStreamFile);
		else
			return null;
	}

	public uint RootFolderId
	{
		get
		{
			return m_nRootFolderId;
		}
	}

	public bool IsFolder
	{
		get
		{
			return m_bIsFolder;
		}
	}

	public UInt32 LastParentRefNo
	{
		get
		{
			return m_nLastParentRefNo;
		}
	}

	public UInt32 LockUserId
	{
		get
		{
			return m_nLockUserId;
		}
	}

	public string StreamPath
	{
		get
		{
			return m_strStreamPath;
		}
	}

	public Changesets SubmittedChangesets
	{
		get
		{
			return new Changesets(this);
		}
	}

	/// <summary>
	/// A changeset is returned only when the name filter matches exactly one. For example, two
	/// changesets sharing the name give Count 2 and return null, and no match also gives null; the
	/// foreach merely takes that single element.
	/// </summary>
	public Changeset SubmittedChangeset(string strChangeName)
	{
		Changesets changesets = new Changesets(this, strChangeName);

		if (changesets.Count == 1)
		{
			foreach (Changeset cs in changesets)
			{
				return cs;
			}
		}

		return null;
	}

	public CustomProperties CustomProperties
	{
		get
		{
			return new CustomProperties(this.Repository.Connection, this.Repository.Id, this.Id);
		}
	}

	// methods
	public bool CreateWorkspace(string strStreamFolder, string strOSRootPath, string strFriendlyName)
	{
		SDK.TPCMReturnCode pcmRet;

		// Locking the Connection object serialises this call with other code that locks the same
		// connection, such as Streams.CreateNew. RefreshWorkspaces runs whether or not creation
		// succeeded.
		lock (this.Repository.Connection)
		{
			pcmRet = SDK.TPCMReturnCode.pcmSuccess;
    
			pcmRet = SDK.PCM_CreateClientWorkspace(
										m_oRepository.Connection.Handle,
										m_oRepository.Id,
										m_nId,
										strStreamFolder,
										strOSRootPath,
										strFriendlyName
									);

			m_oRepository.Connection.HandleExceptions();

			m_oRepository.RefreshWorkspaces();

			return (pcmRet == SDK.TPCMReturnCode.pcmSuccess);
		}
	}

    /// <summary>
    /// Same sequence as the simpler overload, but it calls the advanced SDK entry with a fixed true
    /// as the seventh argument and forwards the three flags.
    /// </summary>
    public bool CreateWorkspace(string strStreamFolder, string strOSRootPath, string strFriendlyName, bool bDownloadAllRevisions, bool bStoreDatabaseInHomeDir, bool bMakeFilesReadOnly)
    {
        SDK.TPCMReturnCode pcmRet;

        lock (this.Repository.Connection)
        {
            pcmRet = SDK.TPCMReturnCode.pcmSuccess;

            pcmRet = SDK.PCM_CreateClientWorkspaceAdvanced(
                                        m_oRepository.Connection.Handle,
                                        m_oRepository.Id,
                                        m_nId,
                                        strStreamFolder,
                                        strOSRootPath,
                                        strFriendlyName,
					true,
                                        bDownloadAllRevisions,
                                        bStoreDatabaseInHomeDir,
                                        bMakeFilesReadOnly
                                    );

            m_oRepository.Connection.HandleExceptions();

            m_oRepository.RefreshWorkspaces();

            return (pcmRet == SDK.TPCMReturnCode.pcmSuccess);
        }
    }

	/// <summary>
	/// A stream type ID of 0 is taken to mean there is no project, leaving m_oProjectItem null. Any
	/// other ID is resolved through Repository.Projects.ById, which may also return whatever null
	/// it gives.
	/// </summary>
	public ProjectItem ProjectItem
	{
		get
		{
			if (m_bLookedForStreamData == false)
			{
				UInt32 nStreamTypeId = SDK.PCM_GetStreamTypeIDFromStreamID(this.Repository.Connection.Handle, this.Repository.Id, m_nId);
				this.Repository.Connection.HandleExceptions();

				if (nStreamTypeId != 0)
					m_oProjectItem = this.Repository.Projects.ById(nStreamTypeId);

				m_bLookedForStreamData = true;
			}

			return m_oProjectItem;
		}
	}
}

/// <summary>
/// With m_bFilter false, m_nParentId is ignored and every stream in StreamArray is seen. With it
/// true, only streams whose ParentId equals m_nParentId are seen.
/// </summary>
public class Streams : System.Collections.IEnumerable
{
	private Repository m_oRepository;
	private UInt32 m_nParentId;
	private bool m_bFilter;

	// constructors
	protected internal Streams(Repository oRepos)
	{
		m_oRepository = oRepos;
		m_nParentId = 0;
		m_bFilter = false;
	}

	protected internal Streams(Repository oRepos, UInt32 nParentId)
	{
		m_oRepository = oRepos;
		m_nParentId = nParentId;
		m_bFilter = true;
	}

	// methods
	public Stream CreateNew(Stream parent, Stream basestream, Changeset basechange, string name, string description)
	{
		SDK.TPCMReturnCode nRet;
		string strAbsolutePath;

		lock (this.m_oRepository.Connection)
		{
			nRet = SDK.PCM_CreateStream(
										m_oRepository.Connection.Handle,
										m_oRepository.Id,
										(parent != null ? parent.Id : 0), name,
										description,
										(basestream != null ? basestream.Id : 0),
										(basechange != null ? basechange.RefNo : 0)
									);

			m_oRepository.Connection.HandleExceptions();

			if (nRet == SDK.TPCMReturnCode.pcmSuccess)
			{
				strAbsolutePath = (parent != null ? parent.StreamPath + "/" : string.Empty) + name;

				// The stream list is reloaded before the lookup. Without the reload, the new
				// stream would not be in StreamArray and ByPath would return null. The path is
				// from the root, so it is looked up in the repository's unfiltered view.
				m_oRepository.RefreshStreams();

				return m_oRepository.Streams.ByPath(strAbsolutePath);
			}
			else
				return null;
		}
	}

	/// <summary>
	/// The count is recomputed by enumerating on every read; no value is cached.
	/// </summary>
	public int Count
	{
		get
		{
			UInt32 nCount = 0;

			if (m_bFilter)
			{
				foreach (Stream oStream in this)
				{
					if (oStream.ParentId == m_nParentId)
						nCount++;
				}
			}
			else
			{
				foreach (Stream oStream in this)
				{
					nCount++;
				}
			}

			return (int)nCount;
		}
	}

	/// <summary>
	/// Linear scan that returns the first stream with a matching Id in this view, or null.
	/// </summary>
	public Stream ById(UInt32 nId)
	{
		if (m_bFilter)
		{
			foreach (Stream oStream in this)
			{
				if (oStream.ParentId == m_nParentId && oStream.Id == nId)
					return oStream;
			}
		}
		else
		{
			foreach (Stream oStream in this)
			{
				if (oStream.Id == nId)
					return oStream;
			}
		}

		return null;
	}

	/// <summary>
	/// This mutates and returns the same instance rather than a copy. Any other reference to this
	/// object therefore sees the new parent filter as well.
	/// </summary>
	public Streams ForParent(UInt32 nParentID)
	{
		m_nParentId = nParentID;
		m_bFilter = true;

		return this;
	}

	/// <summary>
	/// The path is split at its first "/". For "A/B/C", the first match named "A" is taken and
	/// "B/C" is resolved among A's children. If that subtree lacks the rest, null is returned
	/// without trying other streams also named "A". A leading "/" gives index 0 and falls to the
	/// whole-name branch. A null path throws at IndexOf.
	/// </summary>
	public Stream ByPath(string strPath)
	{
		int nIdx = strPath.IndexOf("/");
		
		if (nIdx > 0)
		{
			string strName = strPath.Substring(0, nIdx);
			string strRemain = strPath.Substring(nIdx + 1);

			foreach (Stream oStream in this)
			{
				if (m_bFilter == false || oStream.ParentId == m_nParentId)
				{
					if (oStream.Name == strName)
						return new Streams(m_oRepository, oStream.Id).ByPath(strRemain);
				}
			}
		}
		else
		{
			foreach (Stream oStream in this)
			{
				if (m_bFilter == false || oStream.ParentId == m_nParentId)
				{
					if (oStream.Name == strPath)
						return oStream;
				}
			}
		}
		
		return null;
	}

	public Stream this[string strPath]
	{
		get
		{
			return ByPath(strPath);
		}
	}

	// IEnumerable interface implementation
	public System.Collections.IEnumerator GetEnumerator()
	{
		if (m_bFilter)
		{
			System.Collections.Generic.List<Stream> oStreamList = new System.Collections.Generic.List<Stream>();

			foreach (Stream stream in m_oRepository.StreamArray)
			{
				if (stream.ParentId == m_nParentId)
					oStreamList.Add(stream);
			}

			return oStreamList.GetEnumerator();
		}
		else
		{
			return m_oRepository.StreamArray.GetEnumerator();
		}
	}
}

}
