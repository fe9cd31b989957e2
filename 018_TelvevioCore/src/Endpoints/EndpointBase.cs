/*
 * Base class for service endpoints. At construction it reads the address and interface from the
 * subclass's EndpointAttribute and rejects a null logger or a missing attribute, address or
 * interface. Error and Error<T> both go through ErrorInternal, which logs the failure and builds a
 * Response or DataResponse<T> that carries the code and message. Dispose drops the logger
 * reference.
 */
using System;
using System.Linq;
using Telvevio.Core.Entities;
using Telvevio.Core.Extensions;
using Telvevio.Core.Logging;

namespace Telvevio.Core.Endpoints
{
	public abstract class EndpointBase : DisposableObject, IEndpoint
	{
		public Type Interface { get; private set; }

		public string Address { get; private set; }

		protected ILogger Logger
		{
			get { return _logger; }
		}

		private ILogger _logger;

		protected EndpointBase(ILogger logger)
		{
			if (logger == null)
			{
				throw new ArgumentNullException("logger", "Не задан журнал приложения");
			}

			_logger = logger;

			// Inherited lookup is off, so only an attribute on the concrete class itself is found;
			// one placed on a base class is ignored.
			var attr = GetType().GetCustomAttributes(typeof (EndpointAttribute), false)
				.Cast<EndpointAttribute>().FirstOrDefault();

			if (attr == null)
			{
				throw new InvalidOperationException(string.Format("Отсутствует атрибут EndpointAttribute у точки подключения {0}", GetType().Name));
			}

			if (string.IsNullOrWhiteSpace(attr.Address))
			{
				throw new InvalidOperationException(string.Format("Не задан адрес точки подключения {0}", GetType().Name));
			}
			Address = attr.Address;

			if (attr.Interface == null)
			{
				throw new InvalidOperationException(string.Format("Не задан интерфейс точки подключения {0}", GetType().Name));
			}

            Interface = attr.Interface;
		}

		private T ErrorInternal<T>(object error, Exception ex = null) where T : Response
		{
			int code = -1;
			string message = "Внутренняя ошибка сервера";
			// An enum error supplies its numeric value as the code and its description as the
			// message. Anything else, including null, keeps code -1 and the generic internal-error
			// message. For example, an enum member with value 3 yields code 3.
			if (error is Enum)
			{
				code = Convert.ToInt32(error);
				message = error.GetObjectDescription();
			}

			_logger.Error(string.Format("{0} (Тип ошибки: {1})", message, error), ex);

			// This needs T to have an (int, string) constructor, which Response and
			// DataResponse<T> both provide.
			return (T)Activator.CreateInstance(typeof(T), code, message);
		}
		protected Response Error(object error, Exception ex = null)
		{
			return ErrorInternal<Response>(error, ex);
		}
		protected DataResponse<T> Error<T>(object error, Exception ex = null)
		{
			return ErrorInternal<DataResponse<T>>(error, ex);
		}

		protected override void Dispose(bool disposing)
		{
			_logger = null;
			base.Dispose(disposing);
		}
	}
}
