using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Allabex.ASP.Core.Collections {
	/// <summary>
	/// Коллекция элементов с доступом по ключу без учета регистра. Ключ элемента берется из
	/// <see cref="ICollectionItem.GetKey"/>.
	/// </summary>
	/// <typeparam name="T">Тип элемента коллекции.</typeparam>
	[Serializable]
	public class StringIgnoreCaseKeyedCollection<T> : KeyedCollection<string, T> where T : class {
		public StringIgnoreCaseKeyedCollection()
			: base(StringComparer.OrdinalIgnoreCase) {
		}

		public StringIgnoreCaseKeyedCollection(IEnumerable<T> items)
			: this() {
			foreach (var item in items) {
				Add(item);
			}
		}

		protected override string GetKeyForItem(T item) {
			return ((ICollectionItem)item).GetKey();
		}
	}
}
