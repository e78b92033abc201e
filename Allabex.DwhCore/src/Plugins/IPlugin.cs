using System.Collections;

namespace Allabex.DwhCore.Plugins
{
  // Делегат для передачи значений параметнов внутрь плагина
  // Надо передать переменную argumentKey а СоreManager возвратит
  // Значение аргумента
  public delegate object ArgumentValueGetter(string argumentKey);

  // Делегат для посылки колбэка. Если плагин вывел например окошко
  // и его оттуда надо закрыть
  public delegate void PluginCallBack(object value);

  // Интерфйес для плагинов

  public interface IPlugin
  {
    // Поддерживает работу без сервера
    bool SupportsOffline { get; }

    // PluginCallBack устанавливается CoreManager-ом перед вызовом Execute
    PluginCallBack PluginCallBack { set; }

    // Выполнить плагин с заданными параметрами
    object Execute(ArrayList argumentsList);
  }
}
