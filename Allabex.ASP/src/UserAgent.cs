using System;

namespace Allabex.ASP {
	/// <summary>
	/// Предоставляет информацию о типе клиентского приложения, осуществляющего запрос.
	/// </summary>
	public static class UserAgent {
		/// <summary>
		/// Предоставляет информацию о .NET клиенте.
		/// </summary>
		public static class DotNET {
			/// <summary>
			/// Возвращает значение, предоставляющее информацию о типе, разработанной технологии.
			/// </summary>
			public static ClientPlatformType Type {
				get { return ClientPlatformType.DotNET; }
			}
			/// <summary>
			/// Возвращает значение строкового представления типа .NET клиента по-умолчанию - ".NET Client".
			/// </summary>
			public static string Name {
				get { return ".NET Client"; }
			}
		}

		/// <summary>
		/// Предоставляет информацию о Java клиенте.
		/// </summary>
		public static class Java {
			/// <summary>
			/// Возвращает значение, предоставляющее информацию о типе, разработанной технологии.
			/// </summary>
			public static ClientPlatformType Type {
				get { return ClientPlatformType.Java; }
			}
			/// <summary>
			/// Возвращает значение строкового представления типа Java клиента по-умолчанию - "Java Client".
			/// </summary>
			public static string Name {
				get { return "Java Client"; }
			}
		}

		/// <summary>
		/// Предоставляет информацию о Web клиентах.
		/// </summary>
		public static class Web {
			/// <summary>
			/// Предоставляет информацию о браузере Microsoft Internet Explorer.
			/// </summary>
			public static class IE {
				/// <summary>
				/// Возвращает значение, предоставляющее информацию о типе, для которого разработана технология.
				/// </summary>
				public static ClientPlatformType Type {
					get { return ClientPlatformType.Web; }
				}
				/// <summary>
				/// Возвращает значение строкового представления браузера Internet Explorer.
				/// </summary>
				public static string Name {
					get { return "IE"; }
				}
			}

			/// <summary>
			/// Предоставляет информацию о браузере Opera.
			/// </summary>
			public static class Opera {
				/// <summary>
				/// Возвращает значение, предоставляющее информацию о типе, для которого разработана технология.
				/// </summary>
				public static ClientPlatformType Type {
					get { return ClientPlatformType.Web; }
				}
				/// <summary>
				/// Возвращает значение строкового представления браузера Opera.
				/// </summary>
				public static string Name {
					get { return "Opera"; }
				}
			}
		}
	}
}
