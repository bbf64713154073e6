using System;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised when a custom action is performed.
  /// </summary>
  public class CustomActionEvent
  {
    public Connection Connection;
    internal string RepositoryName;
    internal string StreamName;
    internal string ChangeID;
    public string Action;
    internal string UserName;
    /// <summary>
    /// The date and time of the action.
    /// </summary>
    public DateTime DateAndTime;
    /// <summary>
    /// Handled, Success and Message are filled in by the handler and read back by whoever raised
    /// the event.
    /// </summary>
    public bool Handled;
    public bool Success;
    public string Message;
    public UInt16 CustomActionID;

    /// <summary>
    /// The repository the action applies to.
    /// </summary>
    public Repository Repository
    {
      get
      {
        return Connection.Repositories[RepositoryName];
      }
    }

    /// <summary>
    /// The stream the action applies to.
    /// </summary>
    public Stream Stream
    {
      get
      {
        Repository oRepository = Repository;
        if(oRepository != null)
        {
          return oRepository.Streams[StreamName];
        }

        return null;
      }
    }

    /// <summary>
    /// The submitted changeset the action applies to.
    /// </summary>
    public Changeset Changeset
    {
      get
      {
        // ChangeID is null or empty when the action targets no changeset; no stream lookup is done
        // then.
        if(!string.IsNullOrEmpty(ChangeID))
        {
          Stream oStream = Stream;
          if(oStream != null)
          {
            // Null when the stream or changeset cannot be resolved.
            return oStream.SubmittedChangeset(ChangeID);
          }
        }

        return null;
      }
    }

    /// <summary>
    /// The user.
    /// </summary>
    public UserOrGroup User
    {
      get
      {
        // Resolved by name on each read.
        return Connection.Users.ByName(UserName);
      }
    }
  }
}
