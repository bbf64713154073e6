/*
 * Holds a failed review's repository and user as names and looks each up in the connection
 * whenever Repository or User is read.
 */
using System;

namespace MeltaTra.Client
{
  public class ReviewFailedEvent
  {
    public Connection Connection;
    internal string RepositoryName;
    public string PreChangeID;
    internal string UserName;
    public DateTime DateAndTime;

    public Repository Repository
    {
      get
      {
        return Connection.Repositories[RepositoryName];
      }
    }

    public UserOrGroup User
    {
      get
      {
        return Connection.Users.ByName(UserName);
      }
    }
  }
}
