using System;

namespace MeltaTra.Client
{
    /// <summary>
    /// Generic representation of a MeltaTra Changeset.
    /// </summary>
    public class Changeset
    {
        internal SDK.TChangeset m_tChange;
        private SDK.TPCMWSChangesType m_tType;
        private MeltaTra.Client.Stream m_oStream;
        private MeltaTra.Client.Workspace m_oWorkspace;

        internal Changeset(MeltaTra.SDK.TChangeset tChange, MeltaTra.Client.Stream oStream, MeltaTra.Client.Workspace oWorkspace, SDK.TPCMWSChangesType tType)
        {
            m_tChange = tChange;
            m_oStream = oStream;
            m_oWorkspace = oWorkspace;
            m_tType = tType;

        }

        /// <summary>
        /// The MeltaTra changeset identifier.
        /// </summary>
        public uint Id
        {
            get
            {
                return m_tChange.nId;
            }
        }

        /// <summary>
        /// The MeltaTra changeset identifier string.
        /// </summary>
        public string IdString
        {
            get
            {
                return m_tChange.strId;
            }
        }

        /// <summary>
        /// The MeltaTra client identifier on which the change was checked in (applicable to integrations).
        /// </summary>
        public uint ClientId
        {
            get
            {
                return m_tChange.nClientId;
            }
        }

        /// <summary>
        /// An external unique reference assigned by the checked in user (possibly by Continuous Integration).
        /// </summary>
        public uint RefNo
        {
            get
            {
                return m_tChange.nRefNo;
            }
        }

        /// <summary>
        /// The stream containing the changeset.
        /// </summary>
        public Stream Stream
        {
            get
            {
                return m_oStream;
            }
        }

        /// <summary>
        /// If non-Nothing, the changeset belongs to the specified worksapce.
        /// </summary>
        public Workspace Workspace
        {
            get
            {
                return m_oWorkspace;
            }
        }

        /// <summary>
        /// The date/time of the change.
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                return new DateTime(m_tChange.oTimestamp.nYear, m_tChange.oTimestamp.nMonth, m_tChange.oTimestamp.nDay, m_tChange.oTimestamp.nHour, m_tChange.oTimestamp.nMinute, m_tChange.oTimestamp.nSecond);
            }
        }

        /// <summary>
        /// A full description of the change.
        /// </summary>
        public string Description
        {
            get
            {
                return m_tChange.strDescription;
            }
        }

        /// <summary>
        /// The brief (usually one line) version of the Description
        /// </summary>
        public string BriefDescription
        {
            get
            {
                return m_tChange.strBriefDescription;
            }
        }

        /// <summary>
        /// Name of the MeltaTra client on which the change was checked in.
        /// </summary>
        public string ClientName
        {
            get
            {
                return m_tChange.strClientName;
            }
        }



        /// <summary>
        /// If true, the change represents the creation of a stream.
        /// </summary>
        public bool IsStreamCreationChange
        {
            get
            {
                // A mapping ID of 0 is taken to mean the change created the stream.
                return (m_tChange.nMappingId == 0);
            }
        }

        /// <summary>
        /// If true, the change represents a merge operation (integration), rather than a normal change.
        /// </summary>
        public bool IsMergeChange
        {
            get
            {
                return (m_tChange.bIsMergeChange);
            }
        }

        /// <summary>
        /// A collection of all the items contained in this changeset.
        /// </summary>
        public ChangeItems Items
        {
            // A workspace changeset loads its items by changeset ID for local changes, or by RefNo
            // for integrations. Any other change type gives null. With no workspace, the items are
            // loaded by the stream change's ID string.
            get
            {
                if (m_oWorkspace != null)
                {
                    switch (m_tType)
                    {
                        case SDK.TPCMWSChangesType.pcmWSLocalChanges:
                            return new ChangeItems(this, m_tType, m_tChange.nId);
                        case SDK.TPCMWSChangesType.pcmWSIntegChanges:
                            return new ChangeItems(this, m_tType, m_tChange.nRefNo);
                    }
                    return null;
                }
                else
                {
                    //stream change
                    return new ChangeItems(this, m_tChange.strId);
                }
            }
        }

        /// <summary>
        /// A collection of ProjectItems representing the content finder data entered on this stream for each change
        /// </summary>
        public ProjectItems LinkedProjectItems
        {
            get
            {
                return new ProjectItems(this);
            }
        }

        /// <summary>
        /// Checks the stream first. Workspace-based changesets are built with a null stream, so
        /// they reach the connection through the workspace's stream instead. It returns null if
        /// neither is set.
        /// </summary>
        internal Connection Connection
        {
            get
            {
                if (m_oStream != null)
                    return m_oStream.Repository.Connection;
                if (m_oWorkspace != null)
                    return m_oWorkspace.Stream.Repository.Connection;
                return null;
            }
        }
    }

    /// <summary>
    /// Represents a changeset which can be submitted.
    /// </summary>
    public class LocalChangeset : Changeset
    {
        internal LocalChangeset(SDK.TChangeset tChange, Workspace oWorkspace) : base(tChange, null, oWorkspace, SDK.TPCMWSChangesType.pcmWSLocalChanges)
        {
        }

        /// <summary>
        /// Submit changes to the stream.
        /// </summary>
        public bool Submit(String strDescription)
        {
            // Workspace must be non-null here, which is true for every LocalChangeset constructed
            // through this class.
            SDK.TPCMReturnCode rc = SDK.PCM_SubmitChanges(this.Workspace.Handle, this.IdString, strDescription);
            // This must run after the SDK call so that errors recorded by that call are raised
            // before the return code is checked.
            Connection.HandleExceptions();
            return (rc == SDK.TPCMReturnCode.pcmSuccess);
        }

        /// <summary>
        /// Submits the changeset while explicitly logging a submit from a different user at the specified date and time.
        /// </summary>
        public bool SubmitAsImport(String strDescription, String strUser, DateTime tDateTime)
        {
            // Converts the import date to the SDK date structure. The user and date are recorded
            // in place of the caller's own.
            SDK.TDateTime tPCMDateTime = new SDK.TDateTime(tDateTime);
            SDK.TPCMReturnCode rc = SDK.PCM_SubmitImportChanges(this.Workspace.Handle, this.IdString, strDescription, strUser, tPCMDateTime);
            Connection.HandleExceptions();
            return (rc == SDK.TPCMReturnCode.pcmSuccess);
        }

        /// <summary>
        /// True if this is the default changeset in the workspace to which submitted changes will be added.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return m_tChange.bIsDefault;
            }
        }
    }

    /// <summary>
    /// Represents a changeset which can be integrated/merged.
    /// </summary>
    public class IntegChangeset : Changeset
    {
        internal IntegChangeset(SDK.TChangeset tChange, Workspace oWorkspace) : base(tChange, null, oWorkspace, SDK.TPCMWSChangesType.pcmWSIntegChanges)
        {
        }
    }

    /// <summary>
    /// Represents a changeset which has been submitted to the stream and cannot be changed.
    /// </summary>
    public class SubmittedChangeset : Changeset
    {
        /// <summary>
        /// Passes the local-changes type only to fill the slot. Since no workspace is given, Items
        /// ignores this type.
        /// </summary>
        internal SubmittedChangeset(SDK.TChangeset tChange, Client.Stream oStream) : base(tChange, oStream, null, SDK.TPCMWSChangesType.pcmWSLocalChanges)
        {
        }
    }
}
