using System;

namespace Allabex.ASP
{
  /// <summary>
  /// Аннотирует методы доступные для выполнения на сервере.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
  public class ClientMethodAttribute : Attribute
  {
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="ClientMethodAttribute"/>.
    /// </summary>
    public ClientMethodAttribute()
    {
    }
  }
}
