/*
 * Settings contract for a proxy: on/off, reuse of IE settings, address, port and credentials.
 */
namespace Allabex.DwhCore.Interfaces
{
  public interface IProxyData
  {
    bool   _PXUseProxy{ get; set; }
    bool   _PXUseIESettings{ get; set; }
    string _PXAdress{ get; set; }
    int    _PXPort{ get; set; }
    string _PXName{ get; set; }
    string _PXPass{ get; set; }
  }
}
