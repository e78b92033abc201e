/*
 * Settings contract for client updates: an enable switch, server, port, timeout, mode,
 * notification and stream flags.
 */
namespace Allabex.DwhCore.Interfaces
{
  public interface IClientUpdateData
  {
    bool   _UpdEnabled{ get; set; }
    string _UpdServer{ get; set; }
    int    _UpdPort{ get; set; }
    int    _UpdServerTimeout{ get; set; }
    int    _UpdMode{get;set;}
    bool   _UpdUserNotification{get;set;}
    bool   _UpdStreamMode{get;set;}
  }
}
