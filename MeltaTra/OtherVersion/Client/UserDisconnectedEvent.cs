using System;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised after a user disconnects; carries the same fields as UserConnectedEvent.
  /// </summary>
  public class UserDisconnectedEvent
  {
    public Connection Connection;
    internal string UserName;
    /// <summary>
    /// The name of the client.
    /// </summary>
public string ClientName;
    /// <summary>
    /// The address the client connected from.
    /// </summary>
    public string Address;
    /// <summary>
    /// The date and time the user disconnected.
    /// </summary>
    public DateTime DateAndTime;

    /// <summary>
    /// Returns the disconnected user.
    /// </summary>
    public UserOrGroup User
    {
      get
      {
        // Resolved by name on each read, so a user who has since been removed is not returned.
        return Connection.Users.ByName(UserName);
      }
    }
  }  
}
