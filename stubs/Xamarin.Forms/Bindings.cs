// Stand-in for Xamarin.Forms: Binding (path with dots and indexers, mode, converter, string format, source), the live binding between a source and a target property, IValueConverter and Command.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public interface IValueConverter
	{
		object Convert(object value, Type targetType, object parameter, CultureInfo culture);
		object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
	}

	/// <summary>
	/// BindingBase here has no FallbackValue or TargetNullValue, so a path that cannot be followed
	/// always gives the target property's default value in Refresh. Forms uses FallbackValue there
	/// when one is set.
	/// </summary>
	public abstract class BindingBase
	{
		public BindingMode Mode { get; set; }
		public string StringFormat { get; set; }

		internal virtual object GetSourceValue(object value, Type targetPropertyType) =>
			StringFormat != null ? string.Format(StringFormat, value) : value;

		internal virtual object GetTargetValue(object value, Type sourcePropertyType) => value;
	}

	public sealed class Binding : BindingBase
	{
		public const string SelfPath = ".";

		/// <summary>
		/// An empty or whitespace path is accepted here and binds to the source itself, unlike
		/// Forms, which throws ArgumentException for such a path.
		/// </summary>
		public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
		{
			Path = path ?? throw new ArgumentNullException(nameof(path));
			Mode = mode;
			Converter = converter;
			ConverterParameter = converterParameter;
			StringFormat = stringFormat;
			Source = source;
		}

		public string Path { get; set; }
		public IValueConverter Converter { get; set; }
		public object ConverterParameter { get; set; }
		public object Source { get; set; }

		internal override object GetSourceValue(object value, Type targetPropertyType)
		{
			if (Converter != null)
				value = Converter.Convert(value, targetPropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
			return base.GetSourceValue(value, targetPropertyType);
		}

		internal override object GetTargetValue(object value, Type sourcePropertyType)
		{
			if (Converter != null)
				value = Converter.ConvertBack(value, sourcePropertyType, ConverterParameter, CultureInfo.CurrentUICulture);
			return value;
		}
	}

	// One binding at work: follows the path from its source (listening to every object on the way), sets the target, and writes back in TwoWay/OneWayToSource.
	sealed class BindingExpression
	{
		readonly BindingBase _binding;
		readonly BindableObject _target;
		readonly BindableProperty _property;
		readonly string[] _parts;
		readonly List<INotifyPropertyChanged> _listened = new List<INotifyPropertyChanged>();
		object _context;
		bool _applying, _pushing;

		internal BindingExpression(BindingBase binding, BindableObject target, BindableProperty property)
		{
			_binding = binding;
			_target = target;
			_property = property;
			_parts = Split((binding as Binding)?.Path);
		}

		internal BindingMode Mode => _binding.Mode == BindingMode.Default ? _property.DefaultBindingMode : _binding.Mode;

		object Source => (_binding as Binding)?.Source ?? _context;

		internal void Apply(object context)
		{
			_context = context;
			Refresh();
		}

		internal void Unapply()
		{
			Unlisten();
			_context = null;
		}

		internal void OnTargetChanged()
		{
			if (!_applying && (Mode == BindingMode.TwoWay || Mode == BindingMode.OneWayToSource))
				PushToSource();
		}

		void Refresh()
		{
			Unlisten();
			var mode = Mode;
			if (mode == BindingMode.OneWayToSource)
			{
				PushToSource();
				return;
			}
			bool found = TryWalk(mode != BindingMode.OneTime, out object value);
			value = found ? _binding.GetSourceValue(value, _property.ReturnType) : _property.DefaultValue;
			if (!TypeConversion.TryConvert(ref value, _property.ReturnType, true))
			{
				if (value != null)
					return;
				value = _property.DefaultValue;
			}
			_applying = true;
			try
			{
				_target.SetValueCore(_property, value, fromBinding: true);
			}
			finally
			{
				_applying = false;
			}
		}

		void PushToSource()
		{
			if (_pushing)
				return;
			object owner = Source;
			for (int i = 0; i < _parts.Length - 1 && owner != null; i++)
				if (!TryGet(owner, _parts[i], out owner))
					return;
			if (owner == null || _parts.Length == 0)
				return;
			string last = _parts[_parts.Length - 1];
			Type type = MemberType(owner, last);
			if (type == null)
				return;
			object value = _binding.GetTargetValue(_target.GetValue(_property), type);
			if (!TypeConversion.TryConvert(ref value, type, true))
				return;
			_pushing = true;
			try
			{
				TrySet(owner, last, value);
			}
			finally
			{
				_pushing = false;
			}
			if (Mode == BindingMode.OneWayToSource)
				Listen(Source, _parts.Length > 0 ? _parts[0] : null);
		}

		bool TryWalk(bool listen, out object value)
		{
			value = Source;
			foreach (string part in _parts)
			{
				if (value == null)
					return false;
				if (listen)
					Listen(value, part);
				if (!TryGet(value, part, out value))
					return false;
			}
			return true;
		}

		void Listen(object obj, string part)
		{
			if (obj is INotifyPropertyChanged npc && !_listened.Contains(npc))
			{
				npc.PropertyChanged += OnSourceChanged;
				_listened.Add(npc);
			}
		}

		void Unlisten()
		{
			foreach (var npc in _listened)
				npc.PropertyChanged -= OnSourceChanged;
			_listened.Clear();
		}

		void OnSourceChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_pushing && Mode == BindingMode.OneWayToSource)
				return;
			string name = e.PropertyName;
			if (string.IsNullOrEmpty(name) || _parts.Any(p => p == name || (p.StartsWith("[") && (name == "Item[]" || name == "Item" || name.StartsWith(p)))))
				Refresh();
		}

		static string[] Split(string path)
		{
			if (string.IsNullOrWhiteSpace(path) || path.Trim() == Binding.SelfPath)
				return new string[0];
			var parts = new List<string>();
			foreach (string dotted in path.Trim().Split('.'))
			{
				string p = dotted.Trim();
				int open = p.IndexOf('[');
				if (open < 0)
				{
					if (p.Length > 0)
						parts.Add(p);
					continue;
				}
				if (open > 0)
					parts.Add(p.Substring(0, open));
				foreach (string idx in p.Substring(open).Split(new[] { ']' }, StringSplitOptions.RemoveEmptyEntries))
					parts.Add(idx.Trim() + "]");
			}
			return parts.ToArray();
		}

		static PropertyInfo Indexer(Type type, out object index, string part)
		{
			string key = part.Substring(1, part.Length - 2).Trim();
			foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				var ps = p.GetIndexParameters();
				if (ps.Length != 1)
					continue;
				object k = key;
				if (TypeConversion.TryConvert(ref k, ps[0].ParameterType, true))
				{
					index = k;
					return p;
				}
			}
			index = null;
			return null;
		}

		static PropertyInfo Property(Type type, string name) =>
			type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
				.OrderBy(p => Depth(type, p.DeclaringType)).FirstOrDefault();

		static int Depth(Type from, Type declaring)
		{
			int d = 0;
			for (var t = from; t != null && t != declaring; t = t.BaseType)
				d++;
			return d;
		}

		static bool TryGet(object obj, string part, out object value)
		{
			value = null;
			if (part.StartsWith("["))
			{
				if (obj is Array array && int.TryParse(part.Substring(1, part.Length - 2), out int i))
				{
					if (i < 0 || i >= array.Length)
						return false;
					value = array.GetValue(i);
					return true;
				}
				var ip = Indexer(obj.GetType(), out object index, part);
				if (ip == null || !ip.CanRead)
					return false;
				try
				{
					value = ip.GetValue(obj, new[] { index });
					return true;
				}
				catch (TargetInvocationException e) when (e.InnerException is ArgumentOutOfRangeException || e.InnerException is KeyNotFoundException)
				{
					return false;
				}
			}
			var pi = Property(obj.GetType(), part);
			if (pi == null || !pi.CanRead)
				return false;
			value = pi.GetValue(obj);
			return true;
		}

		static Type MemberType(object obj, string part)
		{
			if (part.StartsWith("["))
				return obj is Array a ? a.GetType().GetElementType() : Indexer(obj.GetType(), out _, part)?.PropertyType;
			var pi = Property(obj.GetType(), part);
			return pi != null && pi.CanWrite ? pi.PropertyType : null;
		}

		static void TrySet(object obj, string part, object value)
		{
			if (part.StartsWith("["))
			{
				if (obj is Array array && int.TryParse(part.Substring(1, part.Length - 2), out int i))
					array.SetValue(value, i);
				else
				{
					var ip = Indexer(obj.GetType(), out object index, part);
					if (ip != null && ip.CanWrite)
						ip.SetValue(obj, value, new[] { index });
				}
				return;
			}
			var pi = Property(obj.GetType(), part);
			if (pi != null && pi.CanWrite)
				pi.SetValue(obj, value);
		}
	}

	public class Command : ICommand
	{
		readonly Action<object> _execute;
		readonly Func<object, bool> _canExecute;

		public Command(Action<object> execute)
		{
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
		}

		public Command(Action execute) : this(execute == null ? null : new Action<object>(o => execute())) { }

		public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
		{
			_canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
		}

		public Command(Action execute, Func<bool> canExecute) : this(execute == null ? null : new Action<object>(o => execute()),
			canExecute == null ? null : new Func<object, bool>(o => canExecute())) { }

		/// <summary>
		/// Nothing here raises CanExecuteChanged, because this stub has no ChangeCanExecute, which
		/// is how Forms' Command raises it.
		/// </summary>
		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

		public void Execute(object parameter) => _execute(parameter);
	}

	public sealed class Command<T> : Command
	{
		/// <summary>
		/// A null execute is not rejected here and fails only when Execute runs. A parameter that
		/// is not a T throws InvalidCastException, and null gives default(T). Forms'
		/// Command&lt;T&gt; throws ArgumentNullException for a null execute and skips execution
		/// when the parameter is not a valid T.
		/// </summary>
		public Command(Action<T> execute) : base(o => execute(Cast(o))) { }

		static T Cast(object o) => o == null ? default(T) : (T)o;
	}
}
