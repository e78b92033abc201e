/*
 * Two-valued exception kind, where Error is 0 and Warning 1.
 */
namespace Allabex.DwhCore.Exceptions
{
  public enum KSExceptionType
  {
    Error,
    Warning
  }
}
