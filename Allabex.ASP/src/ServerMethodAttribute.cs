using System;

namespace Allabex.ASP {
	/// <summary>
	/// Представляет атрибут метода, разрешенного к инициализации из дочерних классов.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public class ServerMethodAttribute : Attribute {
		public ServerMethodAttribute() {}

		/// <summary>
		/// Возвращает или задает признак безопасного метода.
		/// Если метод безопасный, то не требуется авторизация на сервере приложений.
		/// </summary>
		public bool Trusted { get; set; }

		public string MethodDescription { get; set; }

		public string ParamsDescription { get; set; }
	}
}
