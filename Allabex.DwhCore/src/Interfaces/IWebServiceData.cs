/*
 * Settings contract for web service use: switch, address and timeout.
 */
namespace Allabex.DwhCore.Interfaces
{
  public interface IWebServiceData
  {
    bool _WSUseWs { get; set; }
    string _WSAdress { get; set; }
    int _WSTimeout { get; set; }
  }
}
