namespace Telvevio.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.ServiceModel;
	using System.ServiceModel.Description;
	using System.ServiceModel.Web;
	using System.Threading;

	using IoC;

	/// <summary>
	/// Реализует шаблон загрузчика приложения
	/// </summary>
	public abstract class BootstrapperExtend : DisposableObject, IBootstrapper
	{
		#region Public Properties

		/// <summary>
		/// Возвращает или задаёт имя запускаемой сервисной функции
		/// </summary>
		public virtual string Name { get; set; }

		/// <summary>
		/// (см. <see cref="IBootstrapper.Description"/>)
		/// </summary>
		public virtual string Description { get; set; }

		/// <summary>
		/// Возвращает или задаёт состояние запускаемой сервисной функции
		/// </summary>
		public BootstrapperState State { get; set; }

		/// <summary>
		/// Возвращает контейнер зависимостей сервисной функции
		/// </summary>
		public IDependencyContainer Container { get; private set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// (см. <see cref="IBootstrapper.Start"/>
		/// </summary>
		/// <param name="args">Параметры запуска</param>
		public void Start(string[] args)
		{
			try
			{
				this.State = BootstrapperState.Starting;

				// A thread name can be set only once; setting it again throws
				// InvalidOperationException, hence the check.
				if (string.IsNullOrWhiteSpace(Thread.CurrentThread.Name))
				{
					Thread.CurrentThread.Name = "Главный поток приложения";
				}

				// A repeated Start first closes the web hosts of the previous run and disposes the
				// old container, so endpoints never outlive their container.
				if (this.Container != null)
				{
					if (_services != null)
					{
						if (_services.Any())
						{
							foreach (WebServiceHost svs in _services)
							{
								svs.Close();
							}

							_services.Clear();
						}

						_services = null;
					}

					this.Container.Dispose();
				}

				// InitEndpoints resolves from this container, so it can only be called from
				// OnStart or later.
				this.Container = new DependencyContainer();

				// Последовательно выполняем методы старта приложения

				this.OnStart(args, this.Container);

				this.State = BootstrapperState.Started;
			}
			catch (Exception ex)
			{
				// OnError runs before the state changes. The exception is then rethrown to the
				// caller.
				this.OnError(ex);

				this.State = BootstrapperState.Stopped;

				throw;
			}
		}

		/// <summary>
		/// Метод инициализации старта сервисной функции
		/// </summary>
		/// <param name="args">Параметры запуска</param>
		/// <param name="container">Контейнер внедрения зависимостей</param>
		protected virtual void OnStart(string[] args, IDependencyContainer container)
		{
		}

		/// <summary>
		/// (см. <see cref="IBootstrapper.Stop"/>)
		/// </summary>
		public void Stop()
		{
			try
			{
				// OnStop runs before the hosts close and the container is disposed, so overrides
				// can still resolve services.
				this.State = BootstrapperState.Stopping;

				// Последовательно выполняем методы остановки приложения

				this.OnStop();

				if (this._services != null)
				{
					if (this._services.Any())
					{
						foreach (WebServiceHost svs in this._services)
						{
							svs.Close();
						}

						this._services.Clear();
					}

					this._services = null;
				}

				if (this.Container != null)
				{
					this.Container.Dispose();
					// Clearing the reference makes a second Stop, e.g. from Dispose, skip this
					// step.
					this.Container = null;
				}
			}
			catch (Exception ex)
			{
				this.OnError(ex);

				throw;
			}
			finally
			{
				// The state ends as Stopped even when stopping threw.
				this.State = BootstrapperState.Stopped;
			}
		}

		/// <summary>
		/// Метод вызывается при возникновении ошибки в процессе загрузки/остановки сервисной функции
		/// </summary>
		/// <param name="ex">Ошибка</param>
		protected virtual void OnError(Exception ex)
		{
		}

		/// <summary>
		/// Метод уточняет ход остановки сервисной функции
		/// </summary>
		protected virtual void OnStop()
		{
		}

		/// <summary>
		/// (см. <see cref="IBootstrapper.WaitCommands"/>)
		/// </summary>
		/// <returns>Код выхода</returns>
		public virtual int WaitCommands()
		{
			while (true)
			{
				// Blank lines are ignored. Only a command for which OnExecuteCommand returns true
				// ends the loop. The default check lower-cases the command, so "EXIT" also stops
				// it, and the exit code is always 0.
				var command = Console.ReadLine();

				if (!string.IsNullOrWhiteSpace(command) && this.OnExecuteCommand(command))
				{
					break;
				}

				if (command == null)
				{
					// Если поток стандартного вывода заблокирован, переходим в режим ожидания и повторяем попытку ввода команды
					Thread.Sleep(300);
				}
			}

			return 0;
		}

		/// <summary>
		/// Метод обработки команды консоли
		/// </summary>
		/// <param name="command">Команда</param>
		/// <returns>Флаг выхода из функции обработки</returns>
		protected virtual bool OnExecuteCommand(string command)
		{
			// Проверяем, не была ли запрошена команда выхода
			return command.ToLower() == "exit";
		}

		/// <summary>
		/// Метод инициализации внутренних сервисных функций
		/// </summary>
		/// <param name="baseUri">Базовый адрес подключения</param>
		protected void InitEndpoints(string baseUri)
		{
			// The list is null after Stop or a restart, so it is recreated here.
			if (this._services == null)
			{
				this._services = new List<WebServiceHost>();
			}

			// Every IEndpoint in the container gets its own host, which CreateEndpoint opens at
			// once.
			foreach (Endpoints.IEndpoint endpoint in this.Container.ResolveAll<Endpoints.IEndpoint>())
			{
				this._services.Add(this.CreateEndpoint(baseUri, endpoint.Interface, endpoint.GetType(), endpoint.Address));
			}
		}

		/// <summary>
		/// Метод создания внутренних сервисных функций
		/// </summary>
		/// <param name="baseUri">Базовый адрес подключения</param>
		/// <param name="endpointInterface">Интерфейс сервисной функции</param>
		/// <param name="endpointType">Тип сервисной функции</param>
		/// <param name="address">Адрес подключения сервисной функции</param>
		/// <returns>Объект внутренней сервисной функции</returns>
		public WebServiceHost CreateEndpoint(string baseUri, Type endpointInterface, Type endpointType, string address)
		{
			// Создаём связанный параметр конфигурации взаимодействия с сервисной функцией

			var binding = new WebHttpBinding
			{
				MaxBufferSize = int.MaxValue,
				MaxBufferPoolSize = int.MaxValue,
				MaxReceivedMessageSize = int.MaxValue,
				CrossDomainScriptAccessEnabled = true
			};

			// Регистрируем сервисную функция в контейнере зависимостей

			this.Container.RegisterType(endpointInterface, endpointType);

			// Создаём хост сервисной функции

			var host = new DependencyWebServiceHost(this.Container, endpointType, new Uri(baseUri));

			// Добавляем точку подключения к сервисной функции

			host.AddServiceEndpoint(endpointInterface, binding, address);

			// Определяем конфигурацию точки подключения к сервисной функции

			if (host.Description != null)
			{
				foreach (ServiceEndpoint se in host.Description.Endpoints)
				{
					// JSON is the default in both directions. HelpEnabled publishes the WCF help
					// page under the endpoint address.
					var reb = new WebHttpBehavior
					{
						DefaultOutgoingRequestFormat = WebMessageFormat.Json,
						DefaultOutgoingResponseFormat = WebMessageFormat.Json,
						HelpEnabled = true
					};

					se.Behaviors.Add(reb);

					var elements = se.Binding.CreateBindingElements();

					var tbe = elements.Find<System.ServiceModel.Channels.TransportBindingElement>();

					if (tbe != null)
					{
						// The transport limits are raised to int.MaxValue to match the binding
						// limits set above.
						tbe.MaxReceivedMessageSize = int.MaxValue;
						tbe.MaxBufferPoolSize = int.MaxValue;
					}

					foreach (var od in se.Contract.Operations)
					{
						// Lifts the serializer's object-graph item limit for each operation so
						// large responses are not rejected.
						var seb = od.Behaviors.OfType<DataContractSerializerOperationBehavior>().FirstOrDefault();

						if (seb != null)
						{
							seb.MaxItemsInObjectGraph = int.MaxValue;
						}
					}
				}
			}

			// Запускаем сервисную функцию

			host.Open();

			// The host is already open. InitEndpoints keeps it in _services so Stop can close it.
			return host;
		}

		#endregion

		#region Overrides of DisposableObject

		/// <summary>
		/// (см. <see cref="DisposableObject.Dispose(bool)"/>)
		/// </summary>
		/// <param name="disposing">Значение true — означает, что данный метод запускается непосредственно из кода, и значение false — если вызывается из завершающих устройств.</param>
		protected override void Dispose(bool disposing)
		{
			// Both the Dispose and the finalizer paths stop the bootstrapper before marking the
			// object disposed.
			this.Stop();

			base.Dispose(disposing);
		}

		#endregion

		#region Statics

		/// <summary>
		/// Starts empty. Stop sets it to null and InitEndpoints recreates it.
		/// </summary>
		private List<WebServiceHost> _services = new List<WebServiceHost>();

		#endregion
	}
}
