/*
 * Tests and edits flag-style enum values by unboxing both the enum and the argument to int. Has
 * and Is turn a failed cast into false. Add and Remove wrap a failed cast in an ArgumentException
 * that names T.
 */
#region Using directives

using System;

#endregion

namespace Allabex.ASP.Core.Extensions
{
 public static class EnumExtensions
 {
  public static bool Has<T>(this Enum enumValue, T value)
  {
   try
   {
    // Has is true only when every bit of value is set. For 5 (binary 101) and 4, 5 & 4 = 4, so it
    // is true; for 5 and 2, 5 & 2 = 0, so it is false.
    return (((int)(object)enumValue & (int)(object)value) == (int)(object)value);
   }
   catch
   {
    return false;
   }
  }

  public static bool Is<T>(this Enum enumValue, T value)
  {
   try
   {
    return (int)(object)enumValue == (int)(object)value;
   }
   catch
   {
    return false;
   }
  }

  public static T Add<T>(this Enum enumValue, T value)
  {
   try
   {
    return (T)(object)(((int)(object)enumValue | (int)(object)value));
   }
   catch (Exception ex)
   {
    throw new ArgumentException(string.Format("Could not append value from enum type '{0}'.", typeof(T).Name), ex);
   }
  }

  public static T Remove<T>(this Enum enumValue, T value)
  {
   try
   {
    return (T)(object)(((int)(object)enumValue & ~(int)(object)value));
   }
   catch (Exception ex)
   {
    throw new ArgumentException(string.Format("Could not remove value from enum type '{0}'.", typeof(T).Name), ex);
   }
  }
 } 
}
