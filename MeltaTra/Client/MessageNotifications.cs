using System;

namespace MeltaTra.Client
{
    /// <summary>
    /// Notice fields are filled in once when the message arrives and then read as plain data.
    /// </summary>
    public class ReposCreatedEvent
    {
        public Connection Connection;
        public string RepositoryName;   // these aren't strings we expect to set elsewhere, hence not properties
        public DateTime DateAndTime;
    }

    public class ReposDeletedEvent
    {
        public Connection Connection;
        public string Repos;    // these aren't strings we expect to set elsewhere, hence not properties
        public DateTime DateAndTime;
    }

    public class ChangeSubmittedEvent
    {
        public Connection Connection;
        public string RepositoryName;   // these aren't strings we expect to set elsewhere, hence not properties
        public string StreamName;
        public string ChangeID;
        public DateTime DateAndTime;

        /// <summary>
        /// Resolved by name on every access, so the result follows the repositories as they are
        /// now.
        /// </summary>
        public Repository Repository
        {
            get
            {
                return Connection.Repositories[RepositoryName];
            }
        }

        /// <summary>
        /// Null when the repository is not found; the stream is looked up by name within it.
        /// </summary>
        public Stream Stream
        {
            get
            {
                Repository oRepository = Repository;
                if (oRepository != null)
                    return oRepository.Streams[StreamName];
                else
                    return null;
            }
        }

        /// <summary>
        /// Null when the stream is not found; otherwise the submitted change is looked up by its id
        /// string.
        /// </summary>
        public Changeset Changeset
        {
            get
            {
                Stream oStream = Stream;
                if (oStream != null)
                    return oStream.SubmittedChangeset(ChangeID);
                else
                    return null;
            }
        }

    }

    /// <summary>
    /// The repository and user names are internal, so callers outside the library reach them only
    /// through Repository and User.
    /// </summary>
    public class ReviewAssignedEvent
    {
        public Connection Connection;
        internal string RepositoryName;
        public string PreChangeID;
        internal string UserName;
        public DateTime DateAndTime;

        public Repository Repository
        {
            get
            {
                return Connection.Repositories[RepositoryName];
            }
        }

        /// <summary>
        /// Looked up by name on every access rather than kept from the notice.
        /// </summary>
        public UserOrGroup User
        {
            get
            {
                return Connection.Users.ByName(UserName);
            }
        }
    }

    public class ReviewAcceptedEvent
    {
        public Connection Connection;
        public string RepositoryName;
        public string PreChangeID;
        internal string UserName;
        public DateTime DateAndTime;

        public Repository Repository
        {
            get
            {
                return Connection.Repositories[RepositoryName];
            }
        }

        public UserOrGroup User
        {
            get
            {
                return Connection.Users.ByName(UserName);
            }
        }
    }

    /// <summary>
    /// Unlike the assigned and failed notices, the repository name here is public; only the user
    /// name is internal.
    /// </summary>
    public class ReviewRejectedEvent
    {
        public Connection Connection;
        public string RepositoryName;
        public string PreChangeID;
        internal string UserName;
        public DateTime DateAndTime;
    
        public Repository Repository
        {
            get
            {
                return Connection.Repositories[RepositoryName];
            }
        }

        public UserOrGroup User
        {
            get
            {
                return Connection.Users.ByName(UserName);
            }
        }
    }

    public class ReviewFailedEvent
    {
        public Connection Connection;
        internal string RepositoryName;
        public string PreChangeID;
        internal string UserName;
        public DateTime DateAndTime;

        public Repository Repository
        {
            get
            {
                return Connection.Repositories[RepositoryName];
            }
        }

        public UserOrGroup User
        {
            get
            {
                return Connection.Users.ByName(UserName);
            }
        }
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
