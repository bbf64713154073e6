using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace MeltaTra.Client
{
    /// <summary>
    /// Wrapper around a changeset holding local changes in a workspace
    /// </summary>
    public class LocalChangeset : Changeset
    {
        /// <summary>
        /// Called by changeset constructor, not to be used directly
        /// </summary>
        /// <param name="tChange">Change structure, normalised and provided byt server</param>
        /// <param name="oWorkspace">Workspace that provied the changesets</param>
        internal LocalChangeset(SDK.TChangeset tChange, Workspace oWorkspace)
            : base(tChange, null, oWorkspace, SDK.TPCMWSChangesType.pcmWSLocalChanges) { }

        /// <summary>
        /// Submit back onto the stream of origin
        /// </summary>
        /// <param name="strDescription">Description of the submit</param>
        /// <returns>True if successful</returns>
        public bool Submit(string strDescription)
        {
            // True only when the server answers with the success code; any other return code gives
            // false.
            bool bReturn = SDK.PCM_SubmitChanges(
                Workspace.Handle,
                IdString,
                strDescription) == SDK.TPCMReturnCode.pcmSuccess;
            // Called whether or not the submit succeeded, so any pending error from the call is
            // processed before the result is returned.
            Connection.HandleExceptions();
            return bReturn;
        }

        /// <summary>
        /// Submit a changeset with the date/time and user of the orignal submit.
        /// </summary>
        /// <param name="strDescription">Description of the submit</param>
        /// <param name="strUser">The user for the orignal submit</param>
        /// <param name="tDateTime">The date and time for the orignal submit</param>
        /// <returns>True if successful</returns>
        public bool SubmitAsImport(string strDescription, string strUser, DateTime tDateTime)
        {
            // Converted to the SDK date structure because the native call cannot take a .NET
            // DateTime.
            SDK.TDateTime tNewDateTime = new SDK.TDateTime(tDateTime);
            bool bReturn = SDK.PCM_SubmitImportChanges(
                Workspace.Handle,
                IdString,
                strDescription,
                strUser,
                tNewDateTime) == SDK.TPCMReturnCode.pcmSuccess;
            // Handled after the call just as in Submit, so errors surface the same way for
            // imports.
            Connection.HandleExceptions();
            return bReturn;
        }

        /// <summary>
        /// Is this a default changeset
        /// </summary>
        public bool IsDefault
        {
            get { return m_tChange.bIsDefault; }
        }
    }

    /// <summary>
    /// Wrapper around the changeset that holds integration changes pending in a workspace.
    /// </summary>
    public class IntegChangeset : Changeset
    {
        internal IntegChangeset(SDK.TChangeset tChange, Workspace oWorkspace)
            : base(tChange, null, oWorkspace, SDK.TPCMWSChangesType.pcmWSIntegChanges) { }
    }

    /// <summary>
    /// Changeset already submitted to a stream; it has a stream but no workspace, and is created
    /// with the local-changes type.
    /// </summary>
    public class SubmittedChangeset : Changeset
    {
        internal SubmittedChangeset(SDK.TChangeset tChange, Stream oStream)  : base(tChange, oStream, null, SDK.TPCMWSChangesType.pcmWSLocalChanges) { }
    }

    /// <summary>
    /// Event when a user has connected (may not have logged in yet)
    /// </summary>
    public class UserConnectedEvent
    {
        /// <summary>
        /// The connection that received the event
        /// </summary>
        public Connection Connection;

        internal string UserName;

        /// <summary>
        /// The client name provided by the connected user
        /// </summary>
        public string ClientName;

        /// <summary>
        /// The address of the user
        /// </summary>
        public string Address;

        /// <summary>
        /// The date and time the user connected
        /// </summary>
        public DateTime DateAndTime;

        /// <summary>
        /// The object representing the user
        /// </summary>
        public UserOrGroup User
        {
            // Looked up by name each time it is read, so the result follows the connection's
            // current user list.
            get { return Connection.Users.ByName(UserName); }
        }
    }

    /// <summary>
    /// Event triggred when a user has disconnected from the server
    /// </summary>
    public class UserDisconnectedEvent
    {
        /// <summary>
        /// The connection that received the event
        /// </summary>
        public Connection Connection;

        internal string UserName;

        /// <summary>
        /// The user client name that disconnected (not the user name)
        /// </summary>
        public string ClientName;

        /// <summary>
        /// The address of the client
        /// </summary>
        public string Address;

        /// <summary>
        /// The date and time the user disconnected
        /// </summary>
        public DateTime DateAndTime;

        /// <summary>
        /// The user object that disconnected
        /// </summary>
        public UserOrGroup User
        {
            // Resolved on demand from the stored name, so it may be null if the user is no longer
            // known to the connection.
            get { return Connection.Users.ByName(UserName); }
        }
    }

    /// <summary>
    /// Event when a new stream is created
    /// </summary>
    public class StreamCreatedEvent
    {
        /// <summary>
        /// The connection that received this event
        /// </summary>
        public Connection Connection;

        internal string RepositoryName;
        internal string StreamName;

        /// <summary>
        /// The date and time the stream was created
        /// </summary>
        public DateTime DateAndTime;

        /// <summary>
        /// The repository for the new creatd stream
        /// </summary>
        public Repository Repository
        {
            get
            {
                // The repository list can be out of date when this event arrives, so a missing
                // name triggers one refresh before a second lookup.
                Repository oRepo = Connection.Repositories[RepositoryName];
                if (oRepo == null)
                {
                    Connection.RefreshConnection();
                    // The refresh rebuilds the repository collection, so the lookup is repeated
                    // afterwards; a name still not found yields null.
                    oRepo = Connection.Repositories[RepositoryName];
                }
                return oRepo;
            }
        }

        /// <summary>
        /// The stream that was created
        /// </summary>
        public Stream Stream
        {
            get
            {
                Repository rep = Repository;
                if (rep != null)
                {
                    // The stream list is cached per repository, so a newly created stream may be
                    // absent until the streams are refreshed once.
                    Stream oStream = rep.Streams[StreamName];
                    if (oStream == null)
                    {
                        rep.RefreshStreams();
                        oStream = rep.Streams[StreamName];
                    }
                    return oStream;
                }
                // Null when the repository cannot be found even after the refresh.
                return null;
            }
        }
    }

    /// <summary>
    /// Event when a stream has been deleted
    /// </summary>
    public class StreamDeletedEvent
    {
        /// <summary>
        /// The connection that received the event
        /// </summary>
        public Connection Connection;

        internal string RepositoryName;

        /// <summary>
        /// The name of the stream that was deleted
        /// </summary>
        public string StreamName;

        /// <summary>
        /// The date and time the stream was deleted
        /// </summary>
        public DateTime DateAndTime;

        /// <summary>
        /// The repository from which the stream was deleted
        /// </summary>
        public Repository Repository
        {
            // No refresh is attempted here, so this returns whatever the current repository
            // collection holds for the name, which may be null.
            get { return Connection.Repositories[RepositoryName]; }
        }
    }
}
