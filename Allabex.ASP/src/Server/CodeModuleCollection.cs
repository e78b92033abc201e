using Allabex.ASP.Core.Collections;

namespace Allabex.ASP.Server {
	/// <summary>
	/// Представляет потокобезопасную коллекцию служебных объектов.
	/// </summary>
	public class CodeModuleCollection : ThreadSafeStringIgnoreCaseKeyedCollection<CodeModule> {
		#region Constructors

		public CodeModuleCollection() {
		}
		#endregion Constructors
	}
}
