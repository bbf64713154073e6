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
}
