using System;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised after a stream is created.
  /// </summary>
  public class StreamCreatedEvent
  {
    public Connection Connection;
    internal string RepositoryName;
    internal string StreamName;
    /// <summary>
    /// The creation date and time.
    /// </summary>
    public DateTime DateAndTime;

    public Repository Repository
    {
      get
      {
        // A newly created repository may not be in the cached list yet.
        Repository oRepos = this.Connection.Repositories[this.RepositoryName];
        if(oRepos == null)
        {
          // Refreshes so the repository list is reloaded, without reconnecting.
          this.Connection.RefreshConnection();
          oRepos = this.Connection.Repositories[RepositoryName];
        }

        return oRepos;
      }
    }

    public Stream Stream
    {
      get
      {
        Repository oRepository = this.Repository;
        if (oRepository != null)
        {
          // The stream may be newer than the cached stream list, so it is refreshed once and
          // looked up again.
          Stream oStream = oRepository.Streams[StreamName];
          if(oStream == null)
          {
            oRepository.RefreshStreams();
            oStream = oRepository.Streams[StreamName];
          }

          return oStream;
        }

        // Null when the repository still cannot be found after the refresh.
        return null;
      }
    }
  }
}
