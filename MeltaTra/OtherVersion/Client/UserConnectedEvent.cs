using System;

namespace MeltaTra.Client
{
  /// <summary>
  /// Raised after a user connects.
  /// </summary>
  public class UserConnectedEvent
  {
    public Connection Connection;
    /// <summary>
    /// Kept internal so callers resolve the user through User rather than by name.
    /// </summary>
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
    /// The date and time the user connected.
    /// </summary>
    public DateTime DateAndTime;

    /// <summary>
    /// Returns the connected user.
    /// </summary>
    public UserOrGroup User
    {
      get
      {
        // Looked up by name on each read; the result follows whatever Users currently holds on the
        // connection.
        return Connection.Users.ByName(UserName);
      }
    }
  }
}
