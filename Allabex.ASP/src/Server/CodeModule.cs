/*
 * Pairs an assembly-qualified type name with an alias and loads the type on demand. As an
 * ICollectionItem its key is the alias, so collections built on that interface look it up by alias
 * rather than by type name.
 */
using Allabex.ASP.Core.Collections;
using System;
using System.CodeDom.Compiler;

namespace Allabex.ASP.Server
{
  /// <summary>
  /// Информация о программном коде и его учетной записи.
  /// </summary>
  public class CodeModule : ICollectionItem
  {
    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="CodeModule"/>.
    /// </summary>
    /// <param name="assemblyQualifiedName">Значение параметра <see cref="CodeModule.AssemblyQualifiedName"/>.</param>
    /// <param name="alias">Значение параметра <see cref="CodeModule.Alias"/>.</param>
    public CodeModule(string assemblyQualifiedName, string alias)
    {
      AssemblyQualifiedName = assemblyQualifiedName;
      Alias = alias;
    }

    /// <summary>
    /// Возвращает AssemblyQualifiedName-описания.
    /// </summary>
    public string AssemblyQualifiedName { get; private set; }

    /// <summary>
    /// Псевдоним кода.
    /// </summary>
    public string Alias { get; private set; }

    /// <summary>
    /// Загружает тип, заданный <see cref="CodeModule.AssemblyQualifiedName"/>.
    /// </summary>
    public Type Load()
    {
      // Passing true makes Type.GetType throw when the type cannot be found or loaded, so Load
      // never returns null.
      return Type.GetType(AssemblyQualifiedName, true);
    }

    #region ICollectionItem Members

    string ICollectionItem.GetKey()
    {
      return Alias;
    }

    #endregion
    
  }
}
