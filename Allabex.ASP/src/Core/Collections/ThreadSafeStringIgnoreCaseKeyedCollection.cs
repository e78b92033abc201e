using System;
using System.Collections.Generic;

namespace Allabex.ASP.Core.Collections {
	/// <summary>
	/// Представляет потокобезопасную коллекцию элементов, способных обращаться по ключу, без учета регистра.
	/// </summary>
	/// <typeparam name="T">Тип элемента коллекции.</typeparam>
	[Serializable]
	public class ThreadSafeStringIgnoreCaseKeyedCollection<T> : ThreadSafeCollection<T> where T : class {
		/// <summary>
		/// Возвращает или задает элемент коллекции по ключу.
		/// </summary>
		/// <param name="key">Ключ.</param>
		public T this[string key] {
			get {
				T result;
				lock (SyncRoot) {
					if (((StringIgnoreCaseKeyedCollection<T>)Items).Contains(key)) {
						result = ((StringIgnoreCaseKeyedCollection<T>)Items)[key];
					} else {
						result = default(T);
					}
				}
				return result;
			}
			set {
				lock (SyncRoot) {
					if (((StringIgnoreCaseKeyedCollection<T>)Items).Contains(key)) {
						((StringIgnoreCaseKeyedCollection<T>)Items).Remove(key);
					}
					Items.Add(value);
				}
			}
		}

		#region Public Methods

        public ThreadSafeStringIgnoreCaseKeyedCollection() {
            Items = new StringIgnoreCaseKeyedCollection<T>();
        }
        public ThreadSafeStringIgnoreCaseKeyedCollection(IEnumerable<T> items) {
            Items = new StringIgnoreCaseKeyedCollection<T>(items);
        }

        /// <summary>
		/// Указывает, содержит ли коллекция элемент с указанным ключом.
		/// </summary>
		/// <param name="key">Ключ для проверки на наличие в коллекции.</param>
		/// <returns>Значение true, если коллекция содержит элемент с указанным ключом; в противном случае значение false.</returns>
		public bool Contains(string key) {
			lock (SyncRoot) {
				return ((StringIgnoreCaseKeyedCollection<T>)Items).Contains(key);
			}
		}

		/// <summary>
		/// Удаляет элемент с указанным ключом из коллекции.
		/// </summary>
		/// <param name="key">Ключ элемента, который требуется удалить.</param>
		public bool Remove(string key) {
			bool result;
			lock (SyncRoot) {
				if (((StringIgnoreCaseKeyedCollection<T>)Items).Contains(key)) {
					result = ((StringIgnoreCaseKeyedCollection<T>)Items).Remove(key);
				} else {
					result = false;
				}
			}
			return result;
		}

		#endregion Public Methods
	}
}
