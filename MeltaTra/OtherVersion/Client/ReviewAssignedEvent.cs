using System;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised after a review is assigned.
  /// </summary>
  public class ReviewAssignedEvent
  {
    public Connection Connection;
    internal string RepositoryName;
    /// <summary>
    /// Identifies the pending change under review; it is not resolved to an object.
    /// </summary>
    public string PreChangeID;
    internal string UserName;
    /// <summary>
    /// The assignment date and time.
    /// </summary>
    public DateTime DateAndTime;

    /// <summary>
    /// The repository that the review assignment occured in.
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
    /// The user that the review was assigned to.
    /// </summary>
    public UserOrGroup User
    {
      get
      {
        // The assignee, resolved by name on each read.
        return Connection.Users.ByName(UserName);
      }
    }
  }
}
