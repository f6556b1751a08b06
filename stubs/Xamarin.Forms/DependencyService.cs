// Stand-in for Xamarin.Forms: DependencyService (finds [assembly: Dependency] types in every loaded assembly, looking again when asked for what it has not found) and the assembly-level registration attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Xamarin.Forms
{
	public enum DependencyFetchTarget { GlobalInstance, NewInstance }

	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class DependencyAttribute : Attribute
	{
		public DependencyAttribute(Type implementorType)
		{
			Implementor = implementorType;
		}

		public Type Implementor { get; }
	}

	public abstract class HandlerAttribute : Attribute
	{
		protected HandlerAttribute(Type handler, Type target)
		{
			HandlerType = handler;
			TargetType = target;
		}

		public Type HandlerType { get; }
		public Type TargetType { get; }
	}

	// Read by the platform. As in Forms, the first argument (HandlerType) is the element type and the second (TargetType) the renderer it gets.
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
	}

	public static class DependencyService
	{
		static readonly object s_lock = new object();
		static readonly List<Type> s_types = new List<Type>();
		static readonly Dictionary<Type, Type> s_implementors = new Dictionary<Type, Type>();
		static readonly Dictionary<Type, object> s_globals = new Dictionary<Type, object>();
		static readonly HashSet<Assembly> s_scanned = new HashSet<Assembly>();

		public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
		{
			Type implementor;
			lock (s_lock)
			{
				implementor = Find(typeof(T));
				if (implementor == null)
				{
					// Forms looks through the loaded assemblies once, when first used or
					// initialised. This stub looks again after every miss, through assemblies it
					// has not yet seen.
					Scan();
					implementor = Find(typeof(T));
				}
				if (implementor == null)
					return null;
				if (fetchTarget == DependencyFetchTarget.GlobalInstance)
				{
					if (!s_globals.TryGetValue(implementor, out object instance))
						s_globals[implementor] = instance = Activator.CreateInstance(implementor, true);
					return (T)instance;
				}
			}
			return (T)Activator.CreateInstance(implementor, true);
		}

		static Type Find(Type target)
		{
			if (s_implementors.TryGetValue(target, out Type t))
				return t;
			t = s_types.FirstOrDefault(target.IsAssignableFrom);
			if (t != null)
				s_implementors[target] = t;
			return t;
		}

		static void Scan()
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (!s_scanned.Add(assembly))
					continue;
				try
				{
					foreach (var attr in assembly.GetCustomAttributes<DependencyAttribute>())
						if (attr.Implementor != null && !s_types.Contains(attr.Implementor))
							s_types.Add(attr.Implementor);
				}
				catch (Exception e) when (e is TypeLoadException || e is FileNotFoundException || e is BadImageFormatException)
				{
				}
			}
		}
	}
}
