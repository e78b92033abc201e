using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Allabex.ASP.Core.Collections {
	/// <summary>
	/// Представляет потокобезопасную коллекцию элементов.
	/// </summary>
	/// <typeparam name="T">Тип элемента коллекции.</typeparam>
	[Serializable]
	public class ThreadSafeCollection<T> : IList<T>, IList where T : class {
		/// <summary>
		/// Возвращает или задает элемент коллекции по индексу.
		/// </summary>
		/// <param name="index">Индекс.</param>
		object IList.this[int index] {
			get { return this[index]; }
			set { this[index] = (T)value; }
		}

		#region Protected Fields
		protected IList<T> Items;
		#endregion Protected Fields

		#region Public Properties

        public ThreadSafeCollection() {
            SyncRoot = new object();
            Items = new List<T>();
        }
        public ThreadSafeCollection(IEnumerable<T> items, bool readOnly) : this() {
            if (readOnly) {
                Items = new ReadOnlyCollection<T>(items.ToList());
            } else {
                Items = new List<T>(items);
            }
        }

        /// <summary>
		/// Возвращает объект синхронизации для дальнейшей работы с коллекцией в синхронном режиме.
		/// </summary>
		public object SyncRoot {
			get; private set;
		}

		/// <summary>
		/// Возвращает количество элементов, содержащихся в коллекции.
		/// </summary>
		public int Count {
			get {
                lock (SyncRoot) {
                    return Items.Count;
                }
            }
		}

		/// <summary>
		/// Возвращает значение, указывающее, является ли коллекция объектом только для чтения.
		/// </summary>
		public virtual bool IsReadOnly {
            get {
                return Items.IsReadOnly;
            }
		}

		/// <summary>
		/// Возвращает или задает элемент в указанном индексе.
		/// </summary>
		/// <param name="index">Отсчитываемый от нуля индекс элемента, который требуется получить или задать.</param>
		public T this[int index] {
            get {
                lock (SyncRoot) {
                    return Items[index];
                }
            }
            set {
                lock (SyncRoot) {
                    Items[index] = value;
                }
            }
		}

		#endregion Public Properties

		#region Public Methods

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		/// <summary>
		/// Возвращает объект, представляющий безопасный для потоков перечислитель запрошенного объекта.
		/// </summary>
		public IEnumerator<T> GetEnumerator() {
            lock (SyncRoot) {
                return new SyncEnumerable<T>(Items, SyncRoot).GetEnumerator();
            }
		}

		/// <summary>
		/// Добавляет элемент в конец коллекции.
		/// </summary>
		/// <param name="item">Объект, добавляемый в коллекцию.</param>
		public void Add(T item) {
			lock (SyncRoot) {
				Items.Add(item);
			}
		}

		/// <summary>
		/// Удаляет все элементы из коллекции.
		/// </summary>
		public void Clear() {
			lock (SyncRoot) {
				Items.Clear();
			}
		}

		/// <summary>
		/// Определяет, содержит ли коллекция указанное значение.
		/// </summary>
		/// <param name="item">Объект, который требуется найти в коллекции.</param>
		public bool Contains(T item) {
            lock (SyncRoot) {
                return Items.Contains(item);
            }
		}

		/// <summary>
		/// Копирует всю коллекцию в совместимый одномерный массив, начиная с указанного индекса целевого массива.
		/// </summary>
		/// <param name="array">Массив, являющийся конечным пунктом копируемых из коллекции элементов. Массив должен иметь индексацию, начинающуюся с нуля.</param>
		/// <param name="index">Отсчитываемый от нуля индекс в массиве <see cref="T:System.Array"/>, с которого начинается копирование.</param>
		public void CopyTo(T[] array, int index) {
			lock (SyncRoot) {
				Items.CopyTo(array, index);
			}
		}

		/// <summary>
		/// Выполняет поиск указанного объекта и возвращает отсчитываемый от нуля индекс первого вхождения во всю коллекцию.
		/// </summary>
		/// <param name="item">Объект, который требуется найти в коллекции.</param>
		public int IndexOf(T item) {
			lock (SyncRoot) {
				return Items.IndexOf(item);
			}
		}

		/// <summary>
		/// Вставляет объект в коллекцию в указанном месте.
		/// </summary>
		/// <param name="index">Отсчитываемый от нуля индекс, по которому следует вставить <paramref name="item"/>.</param>
		/// <param name="item">Вставляемый объект.</param>
		public void Insert(int index, T item) {
			lock (SyncRoot) {
				Items.Insert(index, item);
			}
		}

		/// <summary>
		/// Удаляет указанный объект из коллекции.
		/// </summary>
		/// <param name="item">Удаляемый объект.</param>
		public bool Remove(T item) {
			lock (SyncRoot) {
				return Items.Remove(item);
			}
		}

		/// <summary>
		/// Удаляет элемент коллекции, который находится в указанном индексе.
		/// </summary>
		/// <param name="index">Отсчитываемый от нуля индекс удаляемого элемента.</param>
		public void RemoveAt(int index) {
			lock (SyncRoot) {
				Items.RemoveAt(index);
			}
		}

		#endregion Public Methods

		#region IList Implementation

		/// <summary>
		/// Возвращает или задает значение, указывающее, является ли массив постоянным. Наследуемые классы могут использовать более надежную реализацию.
		/// </summary>
		public virtual bool IsFixedSize {
			get {
				return false;
			}
		}

		/// <summary>
		/// Добавляет элемент в конец коллекции.
		/// </summary>
		/// <param name="item">Объект, добавляемый в коллекцию.</param>
		/// <returns>Возвращает индекс <paramref name="item"/>.</returns>
		public int Add(object item) {
			var obj = (T)item;
			lock (SyncRoot) {
				Items.Add(obj);
				return Items.Count - 1;
			}
		}

		/// <summary>
		/// Определяет, содержит ли коллекция указанное значение.
		/// </summary>
		/// <param name="item">Объект, который требуется найти в коллекции.</param>
		public bool Contains(object item) {
			return Contains((T)item);
		}

		/// <summary>
		/// Выполняет поиск указанного объекта и возвращает отсчитываемый от нуля индекс первого вхождения во всю коллекцию.
		/// </summary>
		/// <param name="item">Объект, который требуется найти в коллекции.</param>
		public int IndexOf(object item) {
			return IndexOf((T)item);
		}

		/// <summary>
		/// Вставляет элемент в коллекцию <see cref="T:System.Collections.IList"/> с указанным индексом.
		/// </summary>
		/// <param name="index">Отсчитываемый от нуля индекс, по которому следует вставить <paramref name="value"/>.</param>
		/// <param name="value">Вставляемый объект.</param>
		public void Insert(int index, object value) {
			Insert(index, (T)value);
		}

		/// <summary>
		/// Удаляет первый элемент коллекции, совпадающий с указанным объектом.
		/// </summary>
		/// <param name="value">Удаляемый объект.</param>
		public void Remove(object value) {
			Remove((T)value);
		}
		#endregion IList Implementation

		#region ICollection Implementation

		/// <summary>
		/// Возвращает значение, указывающее, синхронизирован ли доступ к коллекции.
		/// </summary>
		public bool IsSynchronized {
			get { return true; }
		}

		/// <summary>
		/// Копирует все элементы коллекции в совместимый одномерный массив <see cref="T:System.Array"/>, начиная с заданного индекса целевого массива.
		/// </summary>
		/// <param name="array">Одномерный массив <see cref="T:System.Array"/>, являющийся конечным пунктом копируемых из коллекции элементов. Массив должен иметь индексацию, начинающуюся с нуля.</param>
		/// <param name="index">Индекс в массиве <paramref name="array"/>, с которого начинается копирование.</param>
		public void CopyTo(Array array, int index) {
			CopyTo((T[])array, index);
		}

		#endregion ICollection Implementation

		#region Object Overrides

		public override string ToString() {
			return string.Format("Count: {0}", Items.Count);
		}

		#endregion Object Overrides
	}
}
