// Stand-in for Xamarin.Forms: BindableProperty and BindableObject (values, defaults, validate/coerce/changing/changed callbacks, bindings, style and trigger setters, the inherited BindingContext).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
	public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

	public sealed class BindableProperty
	{
		public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
		public delegate void BindingPropertyChangedDelegate<in TPropertyType>(BindableObject bindable, TPropertyType oldValue, TPropertyType newValue);
		public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
		public delegate void BindingPropertyChangingDelegate<in TPropertyType>(BindableObject bindable, TPropertyType oldValue, TPropertyType newValue);
		public delegate object CoerceValueDelegate(BindableObject bindable, object value);
		public delegate TPropertyType CoerceValueDelegate<TPropertyType>(BindableObject bindable, TPropertyType value);
		public delegate object CreateDefaultValueDelegate(BindableObject bindable);
		public delegate TPropertyType CreateDefaultValueDelegate<in TDeclarer, TPropertyType>(TDeclarer bindable);
		public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
		public delegate bool ValidateValueDelegate<in TPropertyType>(BindableObject bindable, TPropertyType value);

		BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
			ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
			CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly)
		{
			if (propertyName == null)
				throw new ArgumentNullException(nameof(propertyName));
			PropertyName = propertyName;
			ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
			DeclaringType = declaringType;
			// A default value that converts loosely is stored converted (an int 0 on a double
			// property becomes 0.0), and one that cannot convert is kept as given. Forms instead
			// throws ArgumentException when the default value does not match the return type.
			if (defaultValue == null && defaultValueCreator == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
				defaultValue = Activator.CreateInstance(returnType);
			else if (defaultValue != null)
				TypeConversion.TryConvert(ref defaultValue, returnType, true);
			DefaultValue = defaultValue;
			DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
			ValidateValue = validateValue;
			PropertyChanged = propertyChanged;
			PropertyChanging = propertyChanging;
			CoerceValue = coerceValue;
			DefaultValueCreator = defaultValueCreator;
			IsReadOnly = isReadOnly;
		}

		public string PropertyName { get; }
		public Type ReturnType { get; }
		public Type DeclaringType { get; }
		public object DefaultValue { get; }
		public BindingMode DefaultBindingMode { get; }
		public bool IsReadOnly { get; }
		internal ValidateValueDelegate ValidateValue { get; }
		internal BindingPropertyChangedDelegate PropertyChanged { get; }
		internal BindingPropertyChangingDelegate PropertyChanging { get; }
		internal CoerceValueDelegate CoerceValue { get; }
		internal CreateDefaultValueDelegate DefaultValueCreator { get; }

		public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
			ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
			CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
			new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

		public static BindableProperty Create<TDeclarer, TPropertyType>(Expression<Func<TDeclarer, TPropertyType>> getter, TPropertyType defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay,
			ValidateValueDelegate<TPropertyType> validateValue = null, BindingPropertyChangedDelegate<TPropertyType> propertyChanged = null, BindingPropertyChangingDelegate<TPropertyType> propertyChanging = null,
			CoerceValueDelegate<TPropertyType> coerceValue = null, CreateDefaultValueDelegate<TDeclarer, TPropertyType> defaultValueCreator = null) where TDeclarer : BindableObject =>
			CreateGeneric(MemberName(getter.Body), typeof(TDeclarer), defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue,
				defaultValueCreator == null ? null : (CreateDefaultValueDelegate)(b => defaultValueCreator((TDeclarer)(object)b)), false);

		public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay,
			ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
			CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
			new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

		public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWayToSource,
			ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
			CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null) =>
			new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true));

		static BindableProperty CreateGeneric<TPropertyType>(string name, Type declaringType, TPropertyType defaultValue, BindingMode mode,
			ValidateValueDelegate<TPropertyType> validateValue, BindingPropertyChangedDelegate<TPropertyType> propertyChanged, BindingPropertyChangingDelegate<TPropertyType> propertyChanging,
			CoerceValueDelegate<TPropertyType> coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool readOnly) =>
			new BindableProperty(name, typeof(TPropertyType), declaringType, defaultValue, mode,
				validateValue == null ? null : (ValidateValueDelegate)((b, v) => validateValue(b, (TPropertyType)v)),
				propertyChanged == null ? null : (BindingPropertyChangedDelegate)((b, o, n) => propertyChanged(b, (TPropertyType)o, (TPropertyType)n)),
				propertyChanging == null ? null : (BindingPropertyChangingDelegate)((b, o, n) => propertyChanging(b, (TPropertyType)o, (TPropertyType)n)),
				coerceValue == null ? null : (CoerceValueDelegate)((b, v) => coerceValue(b, (TPropertyType)v)),
				defaultValueCreator, readOnly);

		static string MemberName(Expression body)
		{
			if (body is UnaryExpression u)
				body = u.Operand;
			if (body is MemberExpression m)
				return m.Member.Name;
			if (body is MethodCallExpression c && c.Method.Name.StartsWith("Get", StringComparison.Ordinal))
				return c.Method.Name.Substring(3);
			throw new ArgumentException("getter must be a MemberExpression");
		}

		public override string ToString() => PropertyName;
	}

	public sealed class BindablePropertyKey
	{
		internal BindablePropertyKey(BindableProperty property)
		{
			BindableProperty = property;
		}

		public BindableProperty BindableProperty { get; }
	}

	public abstract class BindableObject : INotifyPropertyChanged
	{
		sealed class Slot
		{
			public object Value;
			public bool IsSet;
			public bool Created;
			public BindingExpression Binding;
		}

		public static readonly BindableProperty BindingContextProperty = BindableProperty.Create("BindingContext", typeof(object), typeof(BindableObject), null,
			propertyChanged: (b, o, n) => b.BindingContextChangedCore());

		readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
		object _parentContext;

		public event PropertyChangedEventHandler PropertyChanged;
		public event PropertyChangingEventHandler PropertyChanging;
		public event EventHandler BindingContextChanged;

		public object BindingContext
		{
			get => _slots.TryGetValue(BindingContextProperty, out var s) && s.IsSet ? s.Value : _parentContext;
			set => SetValue(BindingContextProperty, value);
		}

		public object GetValue(BindableProperty property)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));
			if (property == BindingContextProperty)
				return BindingContext;
			if (_slots.TryGetValue(property, out var slot) && (slot.IsSet || slot.Created))
				return slot.Value;
			if (property.DefaultValueCreator != null)
			{
				slot = GetSlot(property);
				slot.Value = property.DefaultValueCreator(this);
				slot.Created = true;
				return slot.Value;
			}
			return property.DefaultValue;
		}

		public void SetValue(BindableProperty property, object value)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));
			if (property.IsReadOnly)
				throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
			SetValueCore(property, value, manual: true);
		}

		/// <summary>
		/// A null key gives a NullReferenceException here, while Forms checks the key and throws
		/// ArgumentNullException.
		/// </summary>
		public void SetValue(BindablePropertyKey propertyKey, object value) => SetValueCore(propertyKey.BindableProperty, value, manual: true);

		public void SetBinding(BindableProperty targetProperty, BindingBase binding)
		{
			if (targetProperty == null)
				throw new ArgumentNullException(nameof(targetProperty));
			if (binding == null)
				throw new ArgumentNullException(nameof(binding));
			var slot = GetSlot(targetProperty);
			slot.Binding?.Unapply();
			slot.Binding = new BindingExpression(binding, this, targetProperty);
			slot.Binding.Apply(targetProperty == BindingContextProperty ? _parentContext : BindingContext);
		}

		public static void SetInheritedBindingContext(BindableObject bindable, object value)
		{
			bindable._slots.TryGetValue(BindingContextProperty, out var slot);
			if (slot != null && slot.IsSet && slot.Binding == null)
			{
				bindable._parentContext = value;
				return;
			}
			if (slot?.Binding != null)
			{
				bindable._parentContext = value;
				slot.Binding.Apply(value);
				return;
			}
			if (ReferenceEquals(bindable._parentContext, value))
				return;
			bindable._parentContext = value;
			bindable.ApplyBindings();
			bindable.OnBindingContextChanged();
		}

		void ApplyBindings()
		{
			foreach (var pair in _slots.ToList())
				if (pair.Value.Binding != null && pair.Key != BindingContextProperty)
					pair.Value.Binding.Apply(BindingContext);
		}

		protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

		protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) =>
			PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

		void BindingContextChangedCore()
		{
			ApplyBindings();
			OnBindingContextChanged();
		}

		Slot GetSlot(BindableProperty property)
		{
			if (!_slots.TryGetValue(property, out var slot))
				_slots[property] = slot = new Slot();
			return slot;
		}

		// fromBinding: the value comes from the property's own binding. manual: set by code through SetValue, which (as in Forms) ends a OneWay binding on the property.
		internal void SetValueCore(BindableProperty property, object value, bool fromBinding = false, bool manual = false)
		{
			if (!TypeConversion.TryConvert(ref value, property.ReturnType, false))
			{
				System.Diagnostics.Debug.WriteLine($"SetValue: cannot convert {value} to type '{property.ReturnType}'");
				return;
			}
			if (property.ValidateValue != null && !property.ValidateValue(this, value))
				throw new ArgumentException($"Value was an invalid value for {property.PropertyName}", nameof(value));
			if (property.CoerceValue != null)
				value = property.CoerceValue(this, value);
			var slot = GetSlot(property);
			if (manual && slot.Binding != null && slot.Binding.Mode == BindingMode.OneWay)
			{
				slot.Binding.Unapply();
				slot.Binding = null;
			}
			object old = GetValue(property);
			bool same = property == BindingContextProperty ? ReferenceEquals(old, value) : Equals(old, value);
			if (!same)
			{
				property.PropertyChanging?.Invoke(this, old, value);
				OnPropertyChanging(property.PropertyName);
			}
			slot.Value = value;
			slot.IsSet = true;
			if (!fromBinding)
				slot.Binding?.OnTargetChanged();
			if (!same)
			{
				OnPropertyChanged(property.PropertyName);
				property.PropertyChanged?.Invoke(this, old, value);
			}
		}
	}

	public static class BindableObjectExtensions
	{
		public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
			IValueConverter converter = null, string stringFormat = null) =>
			self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
	}

	// The conversions Forms makes when a value is set (widening numbers, implicit operators) and, for bindings, also the invariant-culture conversions.
	static class TypeConversion
	{
		static readonly Type[] Numeric = { typeof(sbyte), typeof(byte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal), typeof(char) };

		internal static bool TryConvert(ref object value, Type type, bool loose)
		{
			if (value == null)
				return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
			Type valueType = value.GetType();
			if (type.IsAssignableFrom(valueType))
				return true;
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			if (target.IsAssignableFrom(valueType))
				return true;
			var cast = FindImplicit(target, valueType, target) ?? FindImplicit(valueType, valueType, target);
			if (cast != null)
			{
				value = cast.Invoke(null, new[] { value });
				return true;
			}
			// Widening here follows the order of Numeric. So int (index 4) goes to uint (5), long,
			// ulong, float, double or decimal, and char, being last, goes to nothing. Forms uses a
			// fixed table that follows the C# implicit numeric conversions, lets char widen to the
			// larger numeric types and also turns numbers into strings.
			if (Array.IndexOf(Numeric, valueType) >= 0 && Array.IndexOf(Numeric, target) > Array.IndexOf(Numeric, valueType) && target != typeof(char))
			{
				value = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
				return true;
			}
			if (!loose)
				return false;
			try
			{
				if (target.IsEnum)
					value = value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value);
				else
					value = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
			{
				return false;
			}
		}

		static MethodInfo FindImplicit(Type on, Type from, Type to)
		{
			foreach (var m in on.GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				if (m.Name != "op_Implicit" || m.ReturnType != to)
					continue;
				var p = m.GetParameters();
				if (p.Length == 1 && p[0].ParameterType.IsAssignableFrom(from))
					return m;
			}
			return null;
		}
	}
}
