using System;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised after a stream is deleted.
  /// </summary>
  public class StreamDeletedEvent
  {
    public Connection Connection;
    internal string RepositoryName;
    public string StreamName;
    /// <summary>
    /// The deletion date and time.
    /// </summary>
    public DateTime DateAndTime;

    public Repository Repository
    {
      get
      {
        // Only the repository is resolvable; the deleted stream is available by name only.
        return this.Connection.Repositories[RepositoryName];
      }
    }
    }
  }
