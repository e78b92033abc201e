using System;

namespace Allabex.ASP.Security {
	/// <summary>
	/// Представляет атрибут метода действующего на стороне клиента приложения.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
	public class TrustedMethodAttribute : Attribute {
		public TrustedMethodAttribute() {}
	}
}
