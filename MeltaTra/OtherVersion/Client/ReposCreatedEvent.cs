using System;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised after a reposiory is created.
  /// </summary>
  public class ReposCreatedEvent
  {
    /// <summary>
    /// Connection to use when resolving the created repository by name.
    /// </summary>
    public Connection Connection;
    public string RepositoryName;
    /// <summary>
    /// The creation date and time.
    /// </summary>
    public DateTime DateAndTime;
  }
}
