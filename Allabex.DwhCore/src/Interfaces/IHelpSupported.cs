/*
 * Contract for objects that expose a read-only help index string.
 */
namespace Allabex.DwhCore.Interfaces
{
  public interface IHelpSupported
  {
    string HelpIndex{ get; }
  }
}
