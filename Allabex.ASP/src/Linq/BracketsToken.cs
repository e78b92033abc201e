/*
 * Wraps a list of tokens as one Token, keeping the given list instance as it is.
 */
using System.Collections.Generic;

namespace Allabex.ASP.Linq
{
  internal class BracketsToken : Token
  {
    private List<Token> tokens;

    public List<Token> Tokens
    {
      get { return tokens; }
    }

    public BracketsToken(List<Token> tokens)
    {
      this.tokens = tokens;
    }
  }
}
