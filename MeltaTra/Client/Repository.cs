namespace MeltaTra.Client
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Repository object
  /// </summary>
  public class Repository
  {
    uint m_nId;
    IntPtr m_tHandle;
    string m_strName;
    Connection m_oConnection;
    uint m_nPermissions;
    private List<Stream> m_arrStreams;
    private bool m_bLoadedStreams;
    private List<Workspace> m_arrWorkspaces;
    private bool m_bLoadedWorkspaces;

    Dictionary<string, FileType> m_mapFileType;

    /// <summary>
    /// Bit flags held in m_nPermissions. Only reposaccessIssueUser is read in this class.
    /// </summary>
    enum TReposAccess
    {
      reposaccessIssueUser = 0x0002,                    // User has Issue associated with the repository
      reposaccessChangesetsViewArchived = 0x0020,       // User can view archived items
      reposaccessChangesetsViewOther = 0x0040,          // User can view items pending in other workspaces.
      reposaccessChangesetsViewCurrent = 0x0080,        // USer can view items pending in current workspace.
      reposaccessAutoMerge = 0x0100,                    // User has auto-merge permission (changes are automatically retro-honoured).
      reposaccessMIMEAdmin = 0x0200,                    // User has administration rights for the file type maps
      reposaccessMultipleCheckout = 0x0400,             // User can overide single edit locks and edit files not committed.
      reposaccessLocksAdmin = 0x0800,                   // User can delete locks for other users.
      reposaccessLocksView = 0x1000,                    // User can see locked files.
      reposaccessScriptAdmin = 0x2000,                  // User can administrate scripts 
      reposaccessSendAllChangeItemsToServer = 0x4000,   // Send all change items to the client during an update 
      reposaccessMergePathAdmin = 0x8000,               // User can administrate the merge path controls
      reposaccessTaskBasedStreams = 0x10000,            // User has task stream management
    }

    /// <summary>
    /// The stream and workspace caches start empty and unloaded, and are filled on first use.
    /// </summary>
    internal Repository(uint nId, IntPtr tHandle, String strName, uint nPermissions, Connection oConnection)
    {
      m_nId = nId;
      m_tHandle = tHandle;
      m_strName = strName;
      m_nPermissions = nPermissions;
      m_oConnection = oConnection;
      m_arrStreams = new List<Stream>();
      m_bLoadedStreams = false;
      m_arrWorkspaces = new List<Workspace>();
      m_bLoadedWorkspaces = false;
    }

    /// <summary>
    /// The Repo identifier
    /// </summary>
    public uint Id
    {
      get { return m_nId; }
    }

    /// <summary>
    /// The repository name
    /// </summary>
    public string Name
    {
      get { return m_strName; }
    }

    /// <summary>
    /// Return all the project items in the repository.
    /// </summary>
    /// <param name="nFilterFlags"></param>
    /// <param name="nRecurseFlags"></param>
    /// <returns></returns>
    public ProjectItems ProjectChildren(ProjectItem oParent, uint nFilterFlags, uint nRecurseFlags)
    {
      // A null parent means the top level of the repository.
      if (oParent != null)
        return oParent.Children(nFilterFlags, nRecurseFlags);

      return new ProjectItems(this, nFilterFlags, nRecurseFlags);
    }

    /// <summary>
    /// Return the caller's tasks, optionally including task groups.
    /// </summary>
    /// <param name="bIncludeGroups"></param>
    /// <returns></returns>
    public ProjectItems MyTasks(bool bIncludeGroups)
    {
      // These flags are passed on unchanged. 16384 is added only when groups are wanted.
      uint nFilterFlags = 9153;
      uint nRecurseFlags = (uint)SDK.TStreamDataGetOption.pcmRecurseActive;
      if(bIncludeGroups)
        nFilterFlags |= (uint)SDK.TStreamDataGetOption.pcmStreamGetOwnerMyGroup;

      return new ProjectItems(this, nFilterFlags, nRecurseFlags);
    }

    /// <summary>
    /// Return a project item based on its stream id.
    /// </summary>
    /// <param name="nItemID"></param>
    /// <returns></returns>
    public ProjectItem ProjectItemById(uint nItemID)
    {
      // Builds the typed item for a stream id. The parent is resolved first, recursing once per
      // ancestor level through nParentId. Returns null when the SDK call fails, and throws for an
      // unknown type.
      SDK.TStreamType sBaseInfo = new SDK.TStreamType();

      SDK.TPCMReturnCode errCode = SDK.PCM_GetStreamTypeByID(Connection.Handle, m_nId, nItemID, ref sBaseInfo);
      this.Connection.HandleExceptions();
      if (errCode == SDK.TPCMReturnCode.pcmSuccess)
      {
        ProjectItem oParent = null;
        if (sBaseInfo.nProjectId > 0)
        {
          oParent = Projects.ById(sBaseInfo.nProjectId);
        }
        if (sBaseInfo.nParentId > 0)
        {
          // When the parent id is the version id, the parent is taken from the project's versions
          // instead of by recursion.
          if (sBaseInfo.nVersionId == sBaseInfo.nParentId)
          {
            oParent = oParent.Versions.ById(sBaseInfo.nVersionId);
          }
          else
          {
            oParent = ProjectItemById(sBaseInfo.nParentId);
          }
        }

        switch (sBaseInfo.tType)
        {
          case SDK.TStreamDataType.pcmStreamTypeProject:
            {
              // A project without a ProjectFolder parent is attached directly to the repository.
              if (oParent == null || !(oParent is ProjectFolder))
                return new Project(sBaseInfo, this);
              return new Project(sBaseInfo, oParent as ProjectFolder);
            }
          case SDK.TStreamDataType.pcmStreamTypeVersionFolder:
            {
              // With no parent, or under a ProjectFolder, this is a ProjectFolder. Under a
              // VersionFolder or Project it is a VersionFolder. Any other parent throws.
              if (oParent == null || oParent is ProjectFolder)
                return new ProjectFolder(sBaseInfo, this);

              if (oParent is VersionFolder || oParent is Project)
                return new VersionFolder(sBaseInfo, oParent);

              throw new System.Exception("Unexpected version folder parent.");
            }
          case SDK.TStreamDataType.pcmStreamTypeVersion:
            return new Version(sBaseInfo, oParent);
          case SDK.TStreamDataType.pcmStreamTypeFeature:
            // A feature with no stream of its own, and not marked to create one, is treated as a
            // TaskFolder.
            if (!sBaseInfo.bCreateNewStream && sBaseInfo.nStreamId == 0)
              return new TaskFolder(sBaseInfo, oParent);

            return new Feature(sBaseInfo, oParent);
          case SDK.TStreamDataType.pcmStreamTypeTask:
            return new Task(sBaseInfo, oParent);
          case SDK.TStreamDataType.pcmStreamTypeRelease:
            return new Release(sBaseInfo, oParent);
          default:
            throw new System.Exception("Unsupported project item type.");
        }
      }

      return null;
    }

    /// <summary>
    /// Return the set of issue views
    /// </summary>
    public IssueViews IssueViews
    {
      get
      {
        return new IssueViews(this, 0);
      }
    }

    /// <summary>
    /// Return the issues from the specified view.
    /// </summary>
    /// <param name="nViewId"></param>
    /// <returns></returns>
    public Issues IssuesByView(uint nViewId)
    {
      return new Issues(this, nViewId);
    }

    /// <summary>
    /// Return the issues in this repo.
    /// </summary>
    public Issues Issues
    {
      get
      {
        return new Issues(this);
      }
    }

    /// <summary>
    /// Is this user an issue user for the repository.
    /// </summary>
    public bool IsIssueUser
    {
      get
      {
        // Tests the reposaccessIssueUser bit (0x0002) of the permissions passed to the
        // constructor.
        return (m_nPermissions & (uint)TReposAccess.reposaccessIssueUser) != 0;
      }
    }

    /// <summary>
    /// The workspaces in this repository.
    /// </summary>
    public Workspaces Workspaces
    {
      get 
      {
        LoadWorkspaces();
        return new Workspaces(this); 
      }
    }

    /// <summary>
    /// Return all the streams from this repo.
    /// </summary>
    public Streams Streams
    {
      get { return new Streams(this); }
    }

    /// <summary>
    /// Return the file type from this repo
    /// </summary>
    public FileTypes FileTypes
    {
      get { return new FileTypes(m_oConnection, m_nId); }
    }

    /// <summary>
    /// Return the custom properties for versions
    /// </summary>
    public CustomProperties CustomProperties
    {
      get { return new CustomProperties(m_oConnection, m_nId, 0); }
    }

    /// <summary>
    /// Return the non-recursive projects for all projects in the repo
    /// </summary>
    public Projects Projects
    {
      // Same filter as ProjectsRecursive, but with recursion flags 0.
      get { return new Projects(this, 992, 0); }
    }

    /// <summary>
    /// Return the recursive projects for all projects in the repo
    /// </summary>
    public Projects ProjectsRecursive
    {
      get { return new Projects(this, 992, (uint)SDK.TStreamDataGetOption.pcmRecurseActive); }
    }

    /// <summary>
    /// THe project folder for the repo.
    /// </summary>
    public ProjectFolders ProjectFolders
    {
      get { return new ProjectFolders(this); }
    }

    public Connection Connection
    {
      get
      {
        return m_oConnection;
      }
    }

    public Changeset SubmittedChangeset(string strChangeName)
    {
      Changesets changes = new Changesets(this, strChangeName);
      if (changes != null)
        return changes.ByName(strChangeName);

      return null;
    }

    public Changeset SubmittedChangeset(uint nChangeId)
    {
      Changesets changes = new Changesets(this, nChangeId);
      if (changes != null)
        return changes.ById(nChangeId);

      return null;
    }

    /// <summary>
    /// The mapping is looked up within this repository's id.
    /// </summary>
    public uint GetPluginIDFromPureCMID(uint nType, uint nPureCMID)
    {
      uint nPluginID = SDK.PCM_GetPluginIDFromPureCMID(m_oConnection.Handle, m_nId, nType, nPureCMID);
      m_oConnection.HandleExceptions();
      return nPluginID;
    }

    public uint GetPureCMIDFromPluginID(uint nType, uint nPluginID)
    {
      uint nPureCMID = SDK.PCM_GetPureCMIDFromPluginID(m_oConnection.Handle, m_nId, nType, nPluginID);
      m_oConnection.HandleExceptions();
      return nPureCMID;
    }

    public void SetMeltaTraPluginID(uint nType, uint nPureCMID, uint nPluginID)
    {
      SDK.PCM_SetPluginIDForPureCMID(m_oConnection.Handle, m_nId, nType, nPureCMID, nPluginID);
      m_oConnection.HandleExceptions();
    }

    /// <summary>
    /// Refreshes the repository on the server, then drops the local workspace cache. The stream
    /// cache is left alone, and RefreshStreams clears it.
    /// </summary>
    public void Refresh()
    {
      SDK.PCM_RefreshRepos(m_oConnection.Handle, m_tHandle);
      m_oConnection.HandleExceptions();

      RefreshWorkspaces();
    }

    /// <summary>
    /// Refresh the stream cache
    /// </summary>
    public void RefreshStreams()
    {
      // Takes the same lock as LoadStreams, so a clear cannot interleave with a load. The next
      // StreamArray access reloads.
      lock (m_arrStreams)
      {
        m_arrStreams.Clear();
        SDK.PCM_RefreshStreams(m_oConnection.Handle, m_nId);
        m_oConnection.HandleExceptions();
        m_bLoadedStreams = false;
      }
    }
    /// <summary>
    /// Return the array of streams in the repo.
    /// </summary>
    internal protected List<Stream> StreamArray
    {
      get 
      {
        // Called on every access, but it only reaches the server when the cache is marked
        // unloaded.
        LoadStreams();
        return m_arrStreams; 
      }
    }

    /// <summary>
    /// Refresh the workspace cache
    /// </summary>
    public void RefreshWorkspaces()
    {
      // Only local: the workspaces are fetched again on the next Workspaces access.
      lock (m_arrWorkspaces)
      {
        m_arrWorkspaces.Clear();
        m_bLoadedWorkspaces = false;
      }
    }

    /// <summary>
    /// Returns the cache as it is, without loading. The Workspaces property loads it first.
    /// </summary>
    internal protected List<Workspace> WorkspaceArray
    {
      get
      {
        return m_arrWorkspaces;
      }
    }

    /// <summary>
    /// The flag is checked inside the lock, so two threads that call at once load the streams only
    /// once. tContext is the SDK's cursor across first/next calls.
    /// </summary>
    void LoadStreams()
    {
      lock (m_arrStreams)
      {
        if (m_bLoadedStreams)
          return;

        SDK.TStream tStream = new SDK.TStream();
        SDK.TPCMReturnCode tRet;
        IntPtr tContext = IntPtr.Zero;

        tRet = SDK.PCM_GetFirstStream(m_oConnection.Handle, Id, ref tContext, ref tStream);
        m_oConnection.HandleExceptions();

        while (tRet == SDK.TPCMReturnCode.pcmSuccess)
        {
          m_arrStreams.Add(new Stream(tStream.nId,
                                                    tStream.nParentId,
                                                    tStream.strName,
                                                    tStream.strDescription,
                                                    tStream.nRootFolderId,
                                                    tStream.bIsFolder,
                                                    tStream.nLastParentRefNo,
                                                    tStream.nLockUserId,
                                                    tStream.strStreamPath,
                                                    this));

          tRet = SDK.PCM_GetNextStream(m_oConnection.Handle, Id, ref tContext, ref tStream);
        }

        m_oConnection.HandleExceptions();

        m_bLoadedStreams = true;
      }
    }

    /// <summary>
    /// Same single-load pattern as LoadStreams, using the workspace lock and a uint cursor on the
    /// repository handle.
    /// </summary>
    void LoadWorkspaces()
    {
      lock (m_arrWorkspaces)
      {
        if (m_bLoadedWorkspaces)
          return;

        SDK.TWorkspace tWorkspace = new SDK.TWorkspace();
        SDK.TPCMReturnCode tRet;
        uint nContext = 0;

        tRet = SDK.PCM_GetFirstWorkspace(m_oConnection.Handle, m_tHandle, ref nContext, ref tWorkspace);
        m_oConnection.HandleExceptions();
        while (tRet == SDK.TPCMReturnCode.pcmSuccess)
        {
          m_arrWorkspaces.Add(new Workspace(this, tWorkspace));

          tRet = SDK.PCM_GetNextWorkspace(m_oConnection.Handle, m_tHandle, ref nContext, ref tWorkspace);
          m_oConnection.HandleExceptions();
        }
        m_oConnection.HandleExceptions();

        m_bLoadedWorkspaces = true;
      }
    }

    /// <summary>
    /// Builds the name-to-type map on the first call and keeps it for the life of this Repository.
    /// Connection-wide types go in first, then repository types replace any with the same key. For
    /// example, if both define a type, the repository's one is returned.
    /// </summary>
    public FileType LookupFileType(String strType)
    {
      if (m_mapFileType == null)
      {
        // Filled before it is published, so another thread never reads a half-filled map.
        Dictionary<String, FileType> mapFileType = new Dictionary<String, FileType>();
        foreach (FileType type in this.Connection.FileTypes)
        {
          mapFileType.Add(type.Type, type);
        }

        foreach (FileType type in this.FileTypes)
        {
          // Dictionary.Add throws on an existing key, so the connection-wide entry is removed
          // before the repository entry is added.
          mapFileType.Remove(type.Type);
          mapFileType.Add(type.Type, type);
        }
        m_mapFileType = mapFileType;
      }

      FileType foundType;
      if (m_mapFileType.TryGetValue(strType, out foundType))
        return foundType;

      return null;
    }
  }

  /// <summary>
  /// Collection of Repository objects
  /// </summary>
  public class Repositories : System.Collections.IEnumerable
  {
    Connection m_oConnection;

    public Repositories(Connection oConnect)
    {
      m_oConnection = oConnect;
    }

    public System.Collections.IEnumerator GetEnumerator()
    {
      return m_oConnection.RepositoryArray.GetEnumerator();
    }

    /// <summary>
    /// The number of repositories
    /// </summary>
    public int Count
    {
      get { return m_oConnection.RepositoryArray.Count; }
    }

    /// <summary>
    /// Return the repository from the id
    /// </summary>
    /// <param name="nId"></param>
    /// <returns></returns>
    public Repository ById(uint nId)
    {
      // Linear search over the connection's repository list. Returns null when no id matches.
      foreach (Repository repos in this)
      {
        if (repos.Id == nId)
          return repos;
      }

      return null;
    }

    /// <summary>
    /// Return the repository from the name.
    /// </summary>
    /// <param name="strName"></param>
    /// <returns></returns>
    public Repository ByName(string strName)
    {
      // Case-sensitive ordinal comparison. Returns the first repository with that name, or null.
      foreach (Repository repos in this)
      {
        if (repos.Name == strName)
          return repos;
      }

      return null;
    }

    /// <summary>
    /// After a successful create, the connection is refreshed so the repository list includes the
    /// new one. It is then found by name, which returns the first repository with that name.
    /// Returns null when the SDK result is not pcmSuccess.
    /// </summary>
    public Repository CreateNew(string strName)
    {
      SDK.TPCMReturnCode tResult = SDK.PCM_CreateRepository(m_oConnection.Handle, strName);
      m_oConnection.HandleExceptions();
      if (tResult == SDK.TPCMReturnCode.pcmSuccess)
      {
        m_oConnection.RefreshConnection();
        return m_oConnection.Repositories.ByName(strName);
      }
      return null;
    }

    public Repository this[uint nReposId]
    {
      get {return ById(nReposId);}
    }

    public Repository this[string strName]
    {
      get { return ByName(strName); }
    }
  }
}
