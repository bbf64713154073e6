/*
 * ProjectItem holds a local copy of one server stream-type record, plus links to its project,
 * version and parent. Each setter or state change edits that copy, sends the whole record back,
 * and then calls HandleExceptions. ProjectItems owns a server query handle, opened for the
 * children of a parent, for changes since a time, or for one changeset. Enumeration copies that
 * handle into a ProjectItemEnum, which fetches records one by one and turns each into a typed
 * subclass through CreateChild. Handles are freed by Dispose or by the finalizer.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace MeltaTra.Client
{
    public class ProjectItem
    {
        /// <summary>
        /// Internal so the Project and Version setters can pass another item's record by ref to
        /// PCM_MoveStreamType.
        /// </summary>
        internal SDK.TStreamType m_tItem;
        /// <summary>
        /// Null for a ProjectFolder, and GetRepository depends on it, so items without a project
        /// need an override to reach the server.
        /// </summary>
        private Project m_oProject;
        private Version m_oVersion;
        private ProjectItem m_oParent;

        internal ProjectItem(SDK.TStreamType tItem, Project oProject, Version oVersion, ProjectItem oParent)
        {
            m_oProject = oProject;
            m_oVersion = oVersion;
            m_oParent = oParent;

            m_tItem = tItem;
        }

        /// <summary>
        /// Sets the state to Open and the owner in one update; true only on pcmSuccess.
        /// </summary>
        public bool Assign(uint nUserId)
        {
            m_tItem.tState = SDK.TStreamDataState.Open;
            m_tItem.nOwnerId = nUserId;
            // The whole record is sent, so any other local edits not yet sent go to the server
            // too.
            SDK.TPCMReturnCode ret = SDK.PCM_UpdateStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem);
            this.Repository.Connection.HandleExceptions();
            return (ret == SDK.TPCMReturnCode.pcmSuccess);
        }

        /// <summary>
        /// Same pattern as Assign, but only the state changes.
        /// </summary>
        public bool Complete()
        {
            m_tItem.tState = SDK.TStreamDataState.Completed;
            SDK.TPCMReturnCode ret = SDK.PCM_UpdateStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem);
            this.Repository.Connection.HandleExceptions();
            return (ret == SDK.TPCMReturnCode.pcmSuccess);
        }
        public bool Close()
        {
            m_tItem.tState = SDK.TStreamDataState.Closed;
            SDK.TPCMReturnCode ret = SDK.PCM_UpdateStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem);
            this.Repository.Connection.HandleExceptions();
            return (ret == SDK.TPCMReturnCode.pcmSuccess);
        }

        public bool Reject()
        {
            m_tItem.tState = SDK.TStreamDataState.Rejected;
            SDK.TPCMReturnCode ret = SDK.PCM_UpdateStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem);
            this.Repository.Connection.HandleExceptions();
            return (ret == SDK.TPCMReturnCode.pcmSuccess);
        }

        /// <summary>
        /// Links the changeset, by its RefNo, to this item's record id.
        /// </summary>
        public bool AssociateChangeset(SubmittedChangeset oChangeset)
        {
            SDK.TPCMReturnCode ret = SDK.PCM_AddTaskChangeset(this.Repository.Connection.Handle, this.Repository.Id, m_tItem.nId, oChangeset.RefNo);
            this.Repository.Connection.HandleExceptions();
            return (ret == SDK.TPCMReturnCode.pcmSuccess);
        }
        /// <summary>
        /// Creates a stream on the server only for a record that has none but is marked to get one,
        /// as AddFeature sets. A folder (stream id 0, bCreateNewStream false) skips creation and
        /// falls through to null.
        /// </summary>
        public Stream CreateStream()
        {
            if ((m_tItem.nStreamId == 0) && m_tItem.bCreateNewStream)
            {
                SDK.TPCMReturnCode ret = SDK.PCM_CreateStreamTypeStream(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem);
                this.Repository.Connection.HandleExceptions();
                if (ret != SDK.TPCMReturnCode.pcmSuccess)
                    return null;
            }
            if (m_tItem.nStreamId > 0)
            {
                // The stream list is refreshed first so a stream created just above can be found
                // by id.
                this.Repository.RefreshStreams();
                return this.Repository.Streams.ById(m_tItem.nStreamId);
            }
            return null;
        }

        /// <summary>
        /// Each call opens a new server query handle, which the caller should dispose.
        /// </summary>
        public virtual ProjectItems Children(uint nFlags, uint nRecursiveOptions)
        {
            return new ProjectItems(this, nFlags, nRecursiveOptions);
        }

        public virtual ProjectItems MyTasks(bool bIncludeGroups)
        {
            // Base flag set, with the group-owner option added when groups are requested.
            uint nFlags = 9153;

            if (bIncludeGroups)
                nFlags |= (uint)SDK.TStreamDataGetOption.pcmStreamGetOwnerMyGroup;

            uint nRecurseFlags = (uint)SDK.TStreamDataGetOption.pcmRecurseActive;

            return new ProjectItems(this, nFlags, nRecurseFlags);
        }
        
        /// <summary>
        /// Every access builds a new collection with its own server handle, so hold on to the
        /// result instead of reading it in a loop.
        /// </summary>
        public virtual Versions Versions
        {
            get
            {
                return new Versions(this);
            }
        }

        public virtual Versions VersionsRecursive
        {
            get
            {
                uint nFlags = 976;

                uint nRecurseFlags = (uint)SDK.TStreamDataGetOption.pcmRecurseActive;

                return new Versions(this, nFlags, nRecurseFlags);
            }
        }

        public VersionFolders VersionFolders
        {
            get
            {
                return new VersionFolders(this);
            }
        }

        public Releases Releases
        {
            get
            {
                return new Releases(this);
            }
        }

        public Features Features
        {
            get
            {
                return new Features(this);
            }
        }

        public TaskFolders TaskFolders
        {
            get
            {
                return new TaskFolders(this);
            }
        }

        public Tasks Tasks
        {
            get
            {
                return new Tasks(this);
            }
        }

        public Tasks TasksRecursive
        {
            get
            {
                uint nFlags = (uint)SDK.TStreamDataGetOption.pcmStreamGetAllTasks;

                uint nRecurseFlags = SDK.StreamDataRecurse;

                return new Tasks(this, nFlags, nRecurseFlags);
            }
        }

        public Features FeaturesRecursive
        {
            get
            {
                uint nFlags = 8130;

                uint nRecurseFlags = SDK.StreamDataRecurse;

                return new Features(this, nFlags, nRecurseFlags);
            }
        }

        /// <summary>
        /// The setter moves this item directly under the target project on the server and clears
        /// its version; local fields change only on success.
        /// </summary>
        public Project Project
        {
            get
            {
                return GetProject;
            }
            set
            {
                SDK.TPCMReturnCode ret = SDK.PCM_MoveStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem, ref value.m_tItem);
                if (ret == SDK.TPCMReturnCode.pcmSuccess)
                {
                    m_oProject = value;
                    m_oVersion = null;
                    m_oParent = value;
                    m_tItem.nProjectId = value.Id;
                    m_tItem.nVersionId = 0;
                    m_tItem.nParentId = value.Id;
                }
                this.Repository.Connection.HandleExceptions();
            }
        }
        /// <summary>
        /// Virtual so ProjectFolder can return null.
        /// </summary>
        public virtual Project GetProject
        {
            get
            {
                return m_oProject;
            }
        }
        public Version Version
        {
            get
            {
                return GetVersion;
            }
            // A null value moves the item back under its own project, out of any version.
            set
            {
                SDK.TPCMReturnCode ret;
                if (value != null)
                {
                    ret = SDK.PCM_MoveStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem, ref value.m_tItem);
                    if (ret == SDK.TPCMReturnCode.pcmSuccess)
                    {
                        m_oProject = value.Project;
                        m_oVersion = value;
                        m_oParent = value;
                        m_tItem.nProjectId = value.Project.Id;
                        m_tItem.nVersionId = value.Id;
                        m_tItem.nParentId = value.Id;
                    }
                }
                else
                {
                    // Needs this.Project to be set, since its record is the move target.
                    ret = SDK.PCM_MoveStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem, ref this.Project.m_tItem);
                    if (ret == SDK.TPCMReturnCode.pcmSuccess)
                    {
                        m_oVersion = null;
                        m_oParent = this.Project;
                        m_tItem.nVersionId = 0;
                        m_tItem.nParentId = this.Project.Id;
                    }
                }
                this.Repository.Connection.HandleExceptions();
            }
        }
        public virtual Version GetVersion
        {
            get
            {
                return m_oVersion;
            }
        }
        public ProjectItem Parent
        {
            get
            {
                return m_oParent;
            }
            set
            {
                // With no parent, a default-initialised record is sent as the move target.
                SDK.TStreamType tParent = (value != null) ? value.m_tItem : new SDK.TStreamType();
                SDK.TPCMReturnCode ret = SDK.PCM_MoveStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem, ref tParent);
                // Local links and ids are copied from the new parent only after a successful move;
                // missing parts become null or 0.
                if (ret == SDK.TPCMReturnCode.pcmSuccess)
                {
                    m_oParent = value;
                    if (value != null)
                    {
                        m_oProject = value.Project;
                        m_oVersion = value.Version;
                    }
                    else
                    {
                        m_oProject = null;
                        m_oVersion = null;
                    }
                    if (value != null && value.Project != null)
                    {
                        m_tItem.nProjectId = value.Project.Id;
                    }
                    else
                    {
                        m_tItem.nProjectId = 0;
                    }
                    if (value != null && value.Version != null)
                    {
                        m_tItem.nVersionId = value.Version.Id;
                    }
                    else
                    {
                        m_tItem.nVersionId = 0;
                    }
                    if (value != null)
                    {
                        m_tItem.nParentId = value.Id;
                    }
                    else
                    {
                        m_tItem.nParentId = 0;
                    }
                }
                this.Repository.Connection.HandleExceptions();
            }
        }
        /// <summary>
        /// The update's return code is not read; errors come only through HandleExceptions.
        /// </summary>
        public string Name
        {
            get
            {
                return m_tItem.pszName;
            }
            set
            {
                m_tItem.pszName = value;
                SDK.PCM_UpdateStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem);
                this.Repository.Connection.HandleExceptions();
            }
        }
        public string Description
        {
            get
            {
                return m_tItem.pszDescription;
            }
            set
            {
                m_tItem.pszDescription = value;
                SDK.PCM_UpdateStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem);
                this.Repository.Connection.HandleExceptions();
            }
        }
        public uint Id
        {
            get
            {
                return m_tItem.nId;
            }
        }
        public Repository Repository
        {
            get
            {
                return GetRepository;
            }
        }
        /// <summary>
        /// Taken from the project, so it is null for an item with no project unless a subclass
        /// overrides it.
        /// </summary>
        public virtual Repository GetRepository
        {
            get
            {
                if (m_oProject != null)
                    return m_oProject.Repository;
                return null;
            }
        }
        public SDK.TStreamDataState State
        {
            get
            {
                return m_tItem.tState;
            }
        }
        /// <summary>
        /// Owner id 0 means no owner; each read builds a new UserOrGroup.
        /// </summary>
        public UserOrGroup Owner
        {
            get
            {
                if (m_tItem.nOwnerId > 0)
                {
                    return new UserOrGroup(m_tItem.nOwnerId, this.Repository.Connection);
                }
                return null;
            }
            set
            {
                // Setting null clears the owner to id 0.
                uint nOwner = 0;
                if (value != null)
                    nOwner = value.Id;
                m_tItem.nOwnerId = nOwner;
                SDK.PCM_UpdateStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem);
                this.Repository.Connection.HandleExceptions();
            }
        }
        public UInt16 Priority
        {
            get
            {
                return m_tItem.nPriority;
            }
            set
            {
                m_tItem.nPriority = value;
                SDK.PCM_UpdateStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem);
                this.Repository.Connection.HandleExceptions();
            }
        }
        public string Url
        {
            get
            {
                return m_tItem.strUrl;
            }
            set
            {
                m_tItem.strUrl = value;
                SDK.PCM_UpdateStreamType(this.Repository.Connection.Handle, this.Repository.Id, ref m_tItem);
                this.Repository.Connection.HandleExceptions();
            }
        }
        /// <summary>
        /// Refreshes the repository's stream list on every read before the lookup.
        /// </summary>
        public Stream Stream
        {
            get
            {
                if (m_tItem.nStreamId > 0)
                {
                    this.Repository.RefreshStreams();
                    return this.Repository.Streams.ById(m_tItem.nStreamId);
                }
                return null;
            }
        }
        public uint StreamId
        {
            get
            {
                return m_tItem.nStreamId;
            }
        }
        public SDK.TStreamDataType StreamDataType
        {
            get
            {
                return m_tItem.tType;
            }
        }
    }

    /// <summary>
    /// A live view over a server query; Count and enumeration each ask the server again.
    /// </summary>
    public class ProjectItems : System.Collections.ICollection, IEnumerable, IDisposable
    {
        /// <summary>
        /// Cache used only by ById; enumeration builds new objects each time.
        /// </summary>
        private Dictionary<uint, ProjectItem> m_mapItems;
        protected ProjectItem m_oParent;
        private Repository m_oRepository;
        protected SDK.TStreamDataType m_tType;
        /// <summary>
        /// Owned by this collection and released in Dispose or the finalizer.
        /// </summary>
        private IntPtr m_tQueryHandle;
        protected bool m_bDisposed;

        /// <summary>
        /// The repository comes from the parent, so the parent must be able to reach one.
        /// </summary>
        protected internal ProjectItems(ProjectItem oParent, uint nFlags, uint nRecursiveOptions)
        {
            m_oParent = oParent;
            m_oRepository = oParent.Repository;
            CommonConstruct(nFlags, nRecursiveOptions);
        }

        protected internal ProjectItems(Repository oRepos, uint nFlags, uint nRecursiveOptions)
        {
            m_oParent = null;
            m_oRepository = oRepos;
            CommonConstruct(nFlags, nRecursiveOptions);
        }

        /// <summary>
        /// Lists the items of one project updated since the given time; there is no parent, so
        /// ParentId is 0.
        /// </summary>
        protected internal ProjectItems(Project oProject, DateTime tLastUpdateTime)
        {
            m_oParent = null;
            m_oRepository = oProject.Repository;

            m_bDisposed = false;
            m_mapItems = new Dictionary<uint, ProjectItem>();

            m_tQueryHandle = SDK.PCM_CreateUpdatedTasksStreamTypesHandle(m_oRepository.Connection.Handle, m_oRepository.Id, oProject.Id, new SDK.TDateTime(tLastUpdateTime));
            m_oRepository.Connection.HandleExceptions();
        }

        /// <summary>
        /// The repository is taken from the changeset's stream, or its workspace's stream for a
        /// changeset without a stream.
        /// </summary>
        public ProjectItems(Changeset oChangeset)
        {
            m_oParent = null;
            // The workspace's stream gives the repository first; a changeset with its own stream
            // overrides it.
            m_oRepository = oChangeset.Workspace != null ? oChangeset.Workspace.Stream.Repository : null;
            if (oChangeset.Stream != null)
                m_oRepository = oChangeset.Stream.Repository;

            m_bDisposed = false;
            m_mapItems = new Dictionary<uint, ProjectItem>();

            m_tQueryHandle = SDK.PCM_CreateChangesetStreamTypesHandle(m_oRepository.Connection.Handle, m_oRepository.Id, oChangeset.RefNo);
            m_oRepository.Connection.HandleExceptions();

        }

        /// <summary>
        /// Parent id 0 asks for items at the top of the repository.
        /// </summary>
        private void CommonConstruct(uint nFlags, uint nRecursiveOptions)
        {
            m_bDisposed = false;
            m_mapItems = new Dictionary<uint, ProjectItem>();
            
            uint nParent = 0;
            if (m_oParent != null)
                nParent = m_oParent.Id;

            m_tQueryHandle = SDK.PCM_CreateChildStreamTypesHandle(m_oRepository.Connection.Handle, m_oRepository.Id, nParent, nFlags, nRecursiveOptions);
            m_oRepository.Connection.HandleExceptions();
        }

        /// <summary>
        /// Frees the handle if Dispose was never called.
        /// </summary>
        ~ProjectItems()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The flag makes repeated calls harmless; the handle is released on both the Dispose and
        /// the finalizer path.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (!m_bDisposed)
            {
                if (m_tQueryHandle != IntPtr.Zero)
                {
                    SDK.PCM_DestroyStreamTypesHandle(m_tQueryHandle);
                    m_tQueryHandle = IntPtr.Zero;
                }
                m_bDisposed = true;
            }
        }

        /// <summary>
        /// Checks the cache first, then fetches the record and resolves its parent by recursion
        /// before wrapping it. Example: item 12 with parent 5, whose parent id is 0; ById(12)
        /// fetches 12, calls ById(5), which caches 5 with no parent, then creates and caches 12
        /// under 5.
        /// </summary>
        public ProjectItem ById(uint nId)
        {
            if (m_mapItems.ContainsKey(nId))
                return m_mapItems[nId];

            SDK.TStreamType tItem = new SDK.TStreamType();
            SDK.TPCMReturnCode iRet = SDK.PCM_GetStreamTypeByID(this.Repository.Connection.Handle, this.Repository.Id, nId, ref tItem);
            this.Repository.Connection.HandleExceptions();
            if (iRet == SDK.TPCMReturnCode.pcmSuccess)
            {
                ProjectItem oParent = null;
                if (tItem.nParentId > 0)
                    oParent = ById(tItem.nParentId);

                ProjectItem oItem = CreateChild(tItem, oParent);
                // Unknown types give null and are not cached, so each later lookup asks the server
                // again.
                if (oItem != null)
                {
                    m_mapItems.Add(nId, oItem);
                }
                return oItem;
            }

            return null;
        }

        /// <summary>
        /// Runs a new server enumeration on each call and returns the first exact, case-sensitive
        /// name match, or null.
        /// </summary>
        public ProjectItem ByName(string strName)
        {
            foreach (ProjectItem oItem in this)
            {
                if (oItem.Name == strName)
                {
                    return oItem;
                }
            }

            return null;
        }

        virtual public Repository Repository
        {
            get
            {
                return m_oRepository;
            }
        }

        /// <summary>
        /// Builds the subclass that matches the record's type. If the given parent is not the
        /// record's real parent, the real one is looked up with ById. Example: in a recursive query
        /// started at item 3, a grandchild with nParentId 8 gets item 8 as parent, not item 3.
        /// </summary>
        internal ProjectItem CreateChild(SDK.TStreamType tItem, ProjectItem oParent)
        {
            uint nParent = 0;
            if (oParent != null)
                nParent = oParent.Id;

            if (tItem.nParentId != nParent)
            {
                oParent = ById(tItem.nParentId);
                nParent = tItem.nParentId;
            }

            switch (tItem.tType)
            {
                // A project sits under a ProjectFolder when it has one, otherwise directly under
                // the repository.
                case (SDK.TStreamDataType.pcmStreamTypeProject):
                    {
                        if (oParent != null && oParent is ProjectFolder)
                            return new Project(tItem, oParent as ProjectFolder);

                        return new Project(tItem, this.Repository);
                    }
                case (SDK.TStreamDataType.pcmStreamTypeVersion):
                    {
                        return new Version(tItem, oParent);
                    }
                // One record type serves both kinds of folder: a version folder when the parent
                // has a project, otherwise a project folder.
                case (SDK.TStreamDataType.pcmStreamTypeVersionFolder):
                    {
                        if (oParent != null && oParent.Project != null)
                            return new VersionFolder(tItem, oParent);

                        if (oParent != null)
                            return new ProjectFolder(tItem, oParent);

                        return new ProjectFolder(tItem, this.Repository);
                    }
                case (SDK.TStreamDataType.pcmStreamTypeFeature):
                    {
                        // Same test as Feature.IsFolder: no stream and none to be created means a
                        // task folder.
                        if (!tItem.bCreateNewStream && tItem.nStreamId == 0)
                            return new TaskFolder(tItem, oParent);

                        return new Feature(tItem, oParent);
                    }
                case (SDK.TStreamDataType.pcmStreamTypeTask):
                    return new Task(tItem, oParent);
                case (SDK.TStreamDataType.pcmStreamTypeRelease):
                    return new Release(tItem, oParent);
                // Other types give null, which ProjectItemEnum skips.
                default:
                    {
                        break;
                    }
            }

            return null;
        }

        internal ProjectItem Parent
        {
            get
            {
                return m_oParent;
            }
        }

        internal uint ParentId
        {
            get
            {
                if (m_oParent != null)
                    return m_oParent.Id;
                return 0;
            }
        }

        internal IntPtr QueryHandle
        {
            get
            {
                return m_tQueryHandle;
            }
        }

        /// <summary>
        /// Asks the server each time. It counts raw records, so items that CreateChild turns into
        /// null still count.
        /// </summary>
        public int Count
        {
            get
            {
                uint nCount = 0;
                SDK.PCM_GetStreamTypeCount(this.Repository.Connection.Handle, m_tQueryHandle, ref nCount);
                this.Repository.Connection.HandleExceptions();
                return (int)nCount;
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
                return this;
            }
        }

        /// <summary>
        /// The enumerator gets its own handle from PCM_CopyStreamTypesHandle and frees it itself.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new ProjectItemEnum(this);
        }

        protected IntPtr GetQueryHandle()
        {
            return m_tQueryHandle;
        }
    }

    /// <summary>
    /// A folder above projects; it has no project or version, so it keeps its repository itself.
    /// </summary>
    public class ProjectFolder : ProjectItem
    {
        private Repository m_oRepos;

        internal ProjectFolder(SDK.TStreamType tFolder, Repository oRepos)
            : base(tFolder, null, null, null)
        {
            m_oRepos = oRepos;
        }

        /// <summary>
        /// Takes the repository from the parent folder's GetRepository, which for a ProjectFolder
        /// is the stored one.
        /// </summary>
        internal ProjectFolder(SDK.TStreamType tFolder, ProjectItem oFolder)
            : base(tFolder, null, null, oFolder)
        {
            m_oRepos =  oFolder.GetRepository;
        }

            public Projects Projects
        {
            get
            {
                return new Projects(this);
            }
        }

        public ProjectFolders ProjectFolders
        {
            get
            {
                return new ProjectFolders(this);
            }
        }

        public override Repository GetRepository
        {
            get
            {
                return m_oRepos;
            }
        }

        /// <summary>
        /// Returns null so that folder code never treats this item as being inside a project.
        /// </summary>
        public override Project GetProject
        {
            get
            {
                return null;
            }
        }

    }

    /// <summary>
    /// Keeps its own repository and overrides Repository with it, since its parent folder has no
    /// project.
    /// </summary>
    public class ProjectFolders : ProjectItems
    {
        private Repository m_oRepos;

        protected internal ProjectFolders(Repository oRepos)
            : base(oRepos, 33728, 0)
        {
            m_oRepos = oRepos;
        }

        protected internal ProjectFolders(Repository oRepos, uint nFlags, uint nRecurseFlags)
            : base(oRepos, nFlags, nRecurseFlags)
        {
            m_oRepos = oRepos;
        }

        protected internal ProjectFolders(ProjectFolder oFolder)
            : base(oFolder, 33728, 0)
        {
            m_oRepos = oFolder.GetRepository;
        }

        protected internal ProjectFolders(ProjectFolder oFolder, uint nFlags, uint nRecurseFlags)
            : base(oFolder, nFlags, nRecurseFlags)
        {
            m_oRepos = oFolder.GetRepository;
        }

        /// <summary>
        /// Creates the version-folder record type; with no project on the parent, CreateChild later
        /// reads it back as a ProjectFolder.
        /// </summary>
        public ProjectFolder AddFolder(string strName)
        {
            SDK.TStreamType tFolder = new SDK.TStreamType();
            tFolder.pszName = strName;
            tFolder.nParentId = ParentId;
            tFolder.tType = SDK.TStreamDataType.pcmStreamTypeVersionFolder;
            tFolder.bIsActive = true;
            tFolder.bInheritOwnerFromParent = true;

            SDK.TPCMReturnCode iRet = SDK.PCM_CreateStreamType(this.Repository.Connection.Handle, GetQueryHandle(), ref tFolder);
            this.Repository.Connection.HandleExceptions();

            if (iRet == SDK.TPCMReturnCode.pcmSuccess)
            {
                // Mirrors CreateChild: under the parent folder if there is one, otherwise at the
                // repository top.
                if (m_oParent != null)
                    return new ProjectFolder(tFolder, m_oParent);
                return new ProjectFolder(tFolder, m_oRepos);
            }
            return null;
        }

        override public Repository Repository
        {
            get
            {
                return m_oRepos;
            }
        }
    }

    /// <summary>
    /// Walks a copied query handle with first and next calls and builds typed items through the
    /// owning collection.
    /// </summary>
    public class ProjectItemEnum : IEnumerator, IDisposable
    {
        private ProjectItems m_oItems;
        private IntPtr m_tQueryHandle;
        private ProjectItem m_oCurrent;
        /// <summary>
        /// True until the first fetch, so MoveNext knows whether to call the first-record or the
        /// next-record function.
        /// </summary>
        private bool m_bGetFirst;
        protected bool m_bDisposed;

        internal ProjectItemEnum(ProjectItems oItems)
        {
            m_oItems = oItems;

            m_tQueryHandle = SDK.PCM_CopyStreamTypesHandle(oItems.QueryHandle);
            m_oCurrent = null;
            m_bGetFirst = true;
        }

        ~ProjectItemEnum()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool bDisposing)
        {
            if (!m_bDisposed)
            {
                if (m_tQueryHandle != IntPtr.Zero)
                {
                    SDK.PCM_DestroyStreamTypesHandle(m_tQueryHandle);
                    m_tQueryHandle = IntPtr.Zero;
                }
                m_bDisposed = true;
            }


        }

        /// <summary>
        /// When nothing has been fetched yet, reading Current advances to the first item.
        /// </summary>
        public object Current
        {
            get
            {
                if (m_oCurrent == null)
                {
                    MoveNext();
                }
                return m_oCurrent;
            }
        }

        public bool MoveNext()
        {
            SDK.TStreamType tItem = new SDK.TStreamType();
            SDK.TPCMReturnCode iRet;
            if (m_bGetFirst)
            {
                iRet = SDK.PCM_GetFirstStreamType(m_oItems.Repository.Connection.Handle, m_tQueryHandle, ref tItem);
                m_oItems.Repository.Connection.HandleExceptions();
                m_bGetFirst = false;
            }
            else
            {
                iRet = SDK.PCM_GetNextStreamType(m_oItems.Repository.Connection.Handle, m_tQueryHandle, ref tItem);
                m_oItems.Repository.Connection.HandleExceptions();
            }
            m_oItems.Repository.Connection.HandleExceptions();
            if (iRet == SDK.TPCMReturnCode.pcmSuccess)
            {
                // Uses the collection's parent; CreateChild finds the right parent itself when the
                // record names another.
                m_oCurrent = m_oItems.CreateChild(tItem, m_oItems.Parent);
                // Records of unknown type are skipped by recursing to the next one, one call
                // deeper per skipped record.
                if(m_oCurrent == null)
                    return MoveNext();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The next MoveNext starts again from the first record on the same handle; Current keeps
        /// its old value until then.
        /// </summary>
        public void Reset()
        {
            m_bGetFirst = true;
        }
    }
}
