// Stand-in for XLabs: the IoC container (XLabs.Ioc: Resolver, SimpleContainer, IResolver, IDependencyContainer).
using System;
using System.Collections.Generic;

namespace XLabs.Ioc
{
	public interface IResolver
	{
		T Resolve<T>() where T : class;

		object Resolve(Type type);
	}

	public interface IDependencyContainer
	{
		IDependencyContainer Register<T>(T instance) where T : class;

		IDependencyContainer Register<T, TImpl>() where T : class where TImpl : class, T;

		IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class;

		IResolver GetResolver();
	}

	/// <summary>A container that is its own resolver; the last registration of a type wins.</summary>
	public class SimpleContainer : IDependencyContainer, IResolver
	{
		readonly Dictionary<Type, Func<object>> services = new Dictionary<Type, Func<object>>();

		public IDependencyContainer Register<T>(T instance) where T : class
		{
			lock (services)
				services[typeof(T)] = () => instance;
			return this;
		}

		public IDependencyContainer Register<T, TImpl>() where T : class where TImpl : class, T
		{
			lock (services)
				services[typeof(T)] = () => Activator.CreateInstance(typeof(TImpl));
			return this;
		}

		public IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class
		{
			lock (services)
				services[typeof(T)] = () => func(this);
			return this;
		}

		public IResolver GetResolver()
		{
			return this;
		}

		public T Resolve<T>() where T : class
		{
			return Resolve(typeof(T)) as T;
		}

		public object Resolve(Type type)
		{
			Func<object> create;
			lock (services)
				if (!services.TryGetValue(type, out create))
					return null;
			return create();
		}
	}

	/// <summary>The app-wide resolver.</summary>
	public static class Resolver
	{
		static IResolver resolver;

		public static bool IsSet
		{
			get { return resolver != null; }
		}

		public static void SetResolver(IResolver instance)
		{
			if (resolver != null)
				throw new InvalidOperationException("The resolver is already set.");
			resolver = instance;
		}

		public static T Resolve<T>() where T : class
		{
			return Current.Resolve<T>();
		}

		public static object Resolve(Type type)
		{
			return Current.Resolve(type);
		}

		static IResolver Current
		{
			get
			{
				if (resolver == null)
					throw new InvalidOperationException("IResolver instance has not been set.");
				return resolver;
			}
		}
	}
}
