using System;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised after a reposiory is deleted.
  /// </summary>
  public class ReposDeletedEvent
  {
    public Connection Connection;
    /// <summary>
    /// Repos holds only the name, because the repository no longer exists once deleted.
    /// </summary>
    public string Repos;
    /// <summary>
    /// The date and time the deletion occured.
    /// </summary>
    public DateTime DateAndTime;
  }
}
