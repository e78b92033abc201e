/*
 * Settings contract for a database connection: server, database, Windows or login authentication,
 * credentials, and two timeouts.
 */
namespace Allabex.DwhCore.Interfaces
{
  public interface IDBConnectionData
  {
    string _DBServer{ get; set; }
    string _DBDatabase{ get; set; }
    bool   _DBUseWinAuth{ get; set; }
    string _DBUser{ get; set; }
    string _DBPass{ get; set; }
    int    _DBConnectionTimeout{ get; set; }
    int    _DBExecutionTimeout{ get; set; }
  }
}
