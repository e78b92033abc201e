using System.Collections;
using System.Collections.Generic;

namespace Allabex.ASP.Core.Collections {
	/// <summary>
	/// Перечисление элементов коллекции, безопасное для потоков: элементы копируются под
	/// блокировкой коллекции, и перечисляется копия.
	/// </summary>
	/// <typeparam name="T">Тип элемента коллекции.</typeparam>
	public class SyncEnumerable<T> : IEnumerable<T> {
		private readonly List<T> items;

		public SyncEnumerable(IEnumerable<T> items, object syncRoot) {
			lock (syncRoot) {
				this.items = new List<T>(items);
			}
		}

		public IEnumerator<T> GetEnumerator() {
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
