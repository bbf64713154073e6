using System;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised after a change set is submitted.
  /// </summary>
  public class ChangeSubmittedEvent
  {
    public Connection Connection;
    public string RepositoryName;
    public string StreamName;
    public string ChangeID;
    /// <summary>
    /// The submit date and time.
    /// </summary>
    public DateTime DateAndTime;

    /// <summary>
    /// The repository in which the change set has been submitted.
    /// </summary>
    public Repository Repository
    {
      get
      {
        // Each read resolves by name again, so later refreshes of Repositories are seen.
        return Connection.Repositories[RepositoryName];
      }
    }

    /// <summary>
    /// The stream in which the change set has been submitted.
    /// </summary>
    public Stream Stream
    {
      get
      {
        Repository oRepository = Repository;
        if(oRepository != null)
        {
          // Cached stream list only; unlike StreamCreatedEvent there is no refresh here, so a new
          // stream may give null.
          return oRepository.Streams[StreamName];
        }

        return null;
      }
    }

    /// <summary>
    /// The submitted changeset.
    /// </summary>
    public Changeset Changeset
    {
      get
      {
        Stream oStream = Stream;
        if(oStream != null)
        {
          // ChangeID is passed as it stands; each step returns null if the previous one could not
          // be resolved.
          return oStream.SubmittedChangeset(ChangeID);
        }

        return null;
      }
    }
  }
}
