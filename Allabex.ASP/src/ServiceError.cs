/*
 * Copies an exception's details into a serializable object, one level per exception, linking inner
 * exceptions through recursive construction. The constructor never fills Data, HResult, StatusCode
 * or StatusDescription.
 */
using System;
using System.Collections;
using Allabex.ASP.Core.Extensions;

namespace Allabex.ASP {
	/// <summary>
	/// Предосталяет данные об ошибке, возникающей в процессе обработки запроса клиентской стороны.
	/// </summary>
	[Serializable]
	public class ServiceError {

		#region Public Properties

		public Hashtable Data { get; set; }

		public string HelpLink { get; set; }

		public int HResult { get; set; }

		public ServiceError InnerException {
			get; set;
		}

		public string Message { get; set; }

		public string Source { get; set; }

		public string StackTrace { get; set; }

		public string FullString { get; set; }

		public string FullMessage { get; set; }

		public int StatusCode { get; set; }

		public string StatusDescription { get; set; }

		public bool IsSessionException { get; set; }

		#endregion Public Properties

		#region Constructors

		public ServiceError() { }

		public ServiceError(Exception error) {
			// A null exception leaves every property at its default.
			if (error != null) {
				if (error.InnerException != null) {
					// Each nested inner exception becomes its own ServiceError, so the chain is
					// rebuilt to full depth.
					InnerException = new ServiceError(error.InnerException);
				}
				HelpLink = error.HelpLink;
				Message = error.Message;
				Source = error.Source;
				StackTrace = error.StackTrace;
				FullString = error.ToString();
				FullMessage = error.GetExceptionMessage();
                // This is a text search of ToString output, which includes inner exceptions, so a
                // session exception nested at any depth sets this flag.
                IsSessionException = FullString.Contains("Allabex.ASP.Server.SessionException");
			}
		}

		#endregion Constructors
	}
}
