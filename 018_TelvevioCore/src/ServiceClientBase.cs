namespace Telvevio.Core
{
	using System;
	using System.Linq;
	using System.ServiceModel;
	using System.ServiceModel.Channels;
	using System.ServiceModel.Description;

	/// <summary>
	/// Предоставляет базовую реализацию интерфейса <see cref="NotificationDisposableObject"/> для последующих производных классов.
	/// Используется для реализации клиента сервиса.
	/// </summary>
	public abstract class ServiceClientBase : NotificationDisposableObject
	{
		#region Protected Methods

		/// <summary>
		/// Метод создания WCF-прокси канала удаленного сервиса.
		/// </summary>
		/// <param name="uri">Uri подключения к сервису.</param>
		/// <param name="timeout">Таймаут соединения с веб-сервисом</param>
		/// <typeparam name="T">Тип контракта сервиса.</typeparam>
		/// <returns>WCF-Прокси-клиент удаленного сервиса.</returns>
		protected T Create<T>(string uri, int timeout = 180)
		{
			// A null, empty or whitespace URI is rejected before any WCF object is created.
			if (string.IsNullOrWhiteSpace(uri))
			{
				throw new ArgumentException("Не задан URI подключения к веб-сервису");
			}

			// One timeout in seconds covers open, close, send and receive; the default 180 is
			// three minutes.
			var factory = new ChannelFactory<T>(new WebHttpBinding
			{
				MaxBufferPoolSize = int.MaxValue,
				MaxBufferSize = int.MaxValue,
				MaxReceivedMessageSize = int.MaxValue,
				OpenTimeout = TimeSpan.FromSeconds(timeout),
				CloseTimeout = TimeSpan.FromSeconds(timeout),
				SendTimeout = TimeSpan.FromSeconds(timeout),
				ReceiveTimeout = TimeSpan.FromSeconds(timeout)
			}, uri);

			// WebHttpBinding works with WebHttpBehavior on the endpoint; the client channel is
			// built for the REST-style web programming model.
			factory.Endpoint.Behaviors.Add(new WebHttpBehavior());

			foreach (var od in factory.Endpoint.Contract.Operations)
			{
				var seredebeh = od.Behaviors.OfType<DataContractSerializerOperationBehavior>().FirstOrDefault();

				if (seredebeh != null)
				{
					seredebeh.MaxItemsInObjectGraph = int.MaxValue;
				}
			}

			// A new factory is built on every call and only the channel is returned.
			return factory.CreateChannel();
		}

		#endregion
	}
}
