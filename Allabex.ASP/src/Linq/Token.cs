namespace Allabex.ASP.Linq
{
  /// <summary>
  /// Base of the tokens an expression is split into.
  /// </summary>
  internal abstract class Token
  {
  }
}
