// Stand-in for the Telvevio.IoC dependency container used by 018_TelvevioCore (BootstrapperExtend, IBootstrapper).
// Only the members 018 calls: IDependencyContainer.RegisterType(Type, Type), ResolveAll<T>(), Dispose(), the
// DependencyContainer class, and DependencyWebServiceHost, a WebServiceHost whose service instances come from the
// container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace Telvevio.IoC
{
	public interface IDependencyContainer : IDisposable
	{
		void RegisterType(Type from, Type to);
		IEnumerable<T> ResolveAll<T>();
		object Resolve(Type type);
	}

	public class DependencyContainer : IDependencyContainer
	{
		private readonly List<KeyValuePair<Type, Type>> _registrations = new List<KeyValuePair<Type, Type>>();
		private readonly List<IDisposable> _created = new List<IDisposable>();

		public void RegisterType(Type from, Type to)
		{
			lock (_registrations)
				_registrations.Add(new KeyValuePair<Type, Type>(from, to));
		}

		public IEnumerable<T> ResolveAll<T>()
		{
			List<Type> types;
			lock (_registrations)
				types = _registrations.Where(r => typeof(T).IsAssignableFrom(r.Value)).Select(r => r.Value).Distinct().ToList();
			return types.Select(t => (T)Create(t)).ToList();
		}

		public object Resolve(Type type)
		{
			Type target;
			lock (_registrations)
				target = _registrations.Where(r => r.Key == type).Select(r => r.Value).LastOrDefault();
			return Create(target ?? type);
		}

		private object Create(Type type)
		{
			if (type.IsAbstract)
				throw new InvalidOperationException("Тип не зарегистрирован: " + type.FullName);
			// The constructor with the most parameters the container can fill is used.
			var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
			var args = ctor.GetParameters().Select(p => p.ParameterType == typeof(IDependencyContainer) ? this : Resolve(p.ParameterType)).ToArray();
			var obj = ctor.Invoke(args);
			var disposable = obj as IDisposable;
			if (disposable != null)
				lock (_created)
					_created.Add(disposable);
			return obj;
		}

		public void Dispose()
		{
			lock (_created)
			{
				foreach (var d in _created)
					d.Dispose();
				_created.Clear();
			}
		}
	}

	public class DependencyWebServiceHost : WebServiceHost
	{
		public DependencyWebServiceHost(IDependencyContainer container, Type serviceType, params Uri[] baseAddresses)
			: base(serviceType, baseAddresses)
		{
			Description.Behaviors.Add(new ContainerBehavior(container, serviceType));
		}

		private class ContainerBehavior : IServiceBehavior, IInstanceProvider
		{
			private readonly IDependencyContainer _container;
			private readonly Type _serviceType;

			public ContainerBehavior(IDependencyContainer container, Type serviceType)
			{
				_container = container;
				_serviceType = serviceType;
			}

			public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
			{
				foreach (ChannelDispatcher cd in host.ChannelDispatchers.OfType<ChannelDispatcher>())
					foreach (EndpointDispatcher ed in cd.Endpoints)
						ed.DispatchRuntime.InstanceProvider = this;
			}

			public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }
			public void Validate(ServiceDescription description, ServiceHostBase host) { }

			public object GetInstance(InstanceContext instanceContext) => _container.Resolve(_serviceType);
			public object GetInstance(InstanceContext instanceContext, Message message) => GetInstance(instanceContext);
			public void ReleaseInstance(InstanceContext instanceContext, object instance) => (instance as IDisposable)?.Dispose();
		}
	}
}
