using System;
using System.Runtime.Serialization;
using MediaBase.Core.Entities;

namespace MediaBase.Core
{
	/// <summary>
	/// Внутреннее исключение системы
	/// </summary>
	[Serializable]
	public sealed class MediaBaseException : Exception
	{
		/// <summary>
		/// Ошибка
		/// </summary>
		public MediaBaseError Error { get; private set; }

		/// <summary>
		/// Данные для дополнительной диагностики ошибки
		/// </summary>
		public object ExtData { get; private set; }

		/// <summary>
		/// Constructor
		/// </summary>
		public MediaBaseException()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error">Error</param>
		/// <param name="message">Text of messge error</param>
		public MediaBaseException(MediaBaseError error, string message)
			: base(message)
		{
			// ExtData stays null with this overload; use the four-argument constructor to attach
			// diagnostic data.
			Error = error;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="error">Error</param>
		/// <param name="message">Text of messge error</param>
		/// <param name="data">Additional data details error</param>
		/// <param name="innerException">Exception details error</param>
		public MediaBaseException(MediaBaseError error, string message, object data, Exception innerException = null)
			: base(message, innerException)
		{
			// innerException defaults to null, so a caller can pass diagnostic data without a
			// causing exception.
			Error = error;
			// Any object is accepted as diagnostic data, including null.
			ExtData = data;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="MediaBaseException" /> class with serialized data.
		/// </summary>
		/// <param name="info">
		/// The <see cref="SerializationInfo" /> that holds the serialized object data
		/// about the exception being thrown.
		/// </param>
		/// <param name="context">The <see cref="StreamingContext" /> that contains contextual information
		/// about the source or destination. </param>
		/// <exception cref="ArgumentNullException">
		/// The <paramref name="info" /> parameter is null.
		/// </exception>
		/// <exception cref="SerializationException">
		/// The class name is null or <see cref="Exception.HResult" /> is zero (0).
		/// </exception>
		public MediaBaseException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
