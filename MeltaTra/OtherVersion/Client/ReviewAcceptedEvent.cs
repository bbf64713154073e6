using System;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised after a change set has been reviewed and accepted.
  /// </summary>
  public class ReviewAcceptedEvent
  {
    public Connection Connection;
    public string RepositoryName;
    /// <summary>
    /// Identifies the accepted pending change; only the ID is carried.
    /// </summary>
    public string PreChangeID;
    internal string UserName;
    /// <summary>
    /// The accept date and time.
    /// </summary>
    public DateTime DateAndTime;

    /// <summary>
    /// The repository that the review was accepted in.
    /// </summary>
    public Repository Repository
    {
      get
      {
        // Resolved by name on each read; null when the name is not in Repositories.
        return Connection.Repositories[RepositoryName];
      }
    }

    /// <summary>
    /// The user that accepted the review.
    /// </summary>
    public UserOrGroup User
    {
      get
      {
        // The reviewer who accepted, resolved by name on each read.
        return Connection.Users.ByName(UserName);
      }
    }
  }
}
