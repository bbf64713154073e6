using System;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised after a change is merged.
  /// </summary>
  public class MergeEvent
  {
    public Connection Connection;
    internal string RepositoryName;
    internal string StreamName;
    /// <summary>
    /// Names the source stream; both stream names are looked up in the same repository.
    /// </summary>
    internal string MergeStreamName;
    internal string ChangeID;
    /// <summary>
    /// The merge date and time.
    /// </summary>
    public DateTime DateAndTime;

    /// <summary>
    /// The repository in which the merge took place.
    /// </summary>
    public Repository Repository
    {
      get
      {
        return Connection.Repositories[RepositoryName];
      }
    }

    /// <summary>
    /// The stream in which the merge took place.
    /// </summary>
    public Stream Stream
    {
      get
      {
        Repository oRepository = this.Repository;
        if(oRepository != null)
        {
          // Resolved from the cached stream list; null if the stream is not present.
          return oRepository.Streams[StreamName];
        }

        return null;
      }
    }

    /// <summary>
    /// The stream from which the change originated.
    /// </summary>
    public Stream MergeStream
    {
      get
      {
        Repository oRepository = this.Repository;
        if(oRepository != null)
        {
          // Null when the source stream is not in the same repository's cached list.
          return oRepository.Streams[MergeStreamName];
        }

        return null;
      }
    }

    /// <summary>
    /// Returns the changeset that was merged in.
    /// </summary>
    public Changeset Changeset
    {
      get
      {
        Stream oStream = this.Stream;
        if(oStream != null)
        {
          // Looked up by name through SubmittedChangesets, unlike SubmittedChangeset(ID) in the
          // other events.
          return oStream.SubmittedChangesets.ByName(ChangeID);
        }

        return null;
      }
    }
  }
}
