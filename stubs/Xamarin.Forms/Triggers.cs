// Stand-in for Xamarin.Forms: triggers (EventTrigger running TriggerAction<T> when the element raises the named event) and behaviours (Behavior<T> attached and detached with the element's Behaviors list).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Xamarin.Forms
{
	public abstract class TriggerBase : BindableObject
	{
		internal abstract void AttachTo(BindableObject bindable);
		internal abstract void DetachFrom(BindableObject bindable);
	}

	public abstract class TriggerAction
	{
		internal TriggerAction(Type associatedType)
		{
			AssociatedType = associatedType;
		}

		protected Type AssociatedType { get; }

		protected abstract void Invoke(object sender);

		internal void DoInvoke(object sender) => Invoke(sender);
	}

	public abstract class TriggerAction<T> : TriggerAction where T : BindableObject
	{
		protected TriggerAction() : base(typeof(T)) { }

		protected override void Invoke(object sender) => Invoke((T)sender);

		protected abstract void Invoke(T sender);
	}

	public sealed class EventTrigger : TriggerBase
	{
		readonly Dictionary<BindableObject, (EventInfo info, Delegate handler)> _attached = new Dictionary<BindableObject, (EventInfo, Delegate)>();

		/// <summary>
		/// In this stub Event can be set at any time, and a change reaches only elements attached
		/// afterwards. Forms throws InvalidOperationException when Event is changed after the
		/// trigger has been applied.
		/// </summary>
		public string Event { get; set; }
		public IList<TriggerAction> Actions { get; } = new List<TriggerAction>();

		internal override void AttachTo(BindableObject bindable)
		{
			if (Event == null || _attached.ContainsKey(bindable))
				return;
			var info = bindable.GetType().GetRuntimeEvent(Event);
			if (info == null)
			{
				// As Forms: a trigger on an event the element does not have is left out (Forms logs a warning).
				System.Diagnostics.Debug.WriteLine($"EventTrigger: no event {Event} on {bindable.GetType()}");
				return;
			}
			var handler = typeof(EventTrigger).GetMethod(nameof(OnEventTriggered), BindingFlags.NonPublic | BindingFlags.Instance).CreateDelegate(info.EventHandlerType, this);
			info.AddEventHandler(bindable, handler);
			_attached[bindable] = (info, handler);
		}

		internal override void DetachFrom(BindableObject bindable)
		{
			if (_attached.TryGetValue(bindable, out var a))
			{
				a.info.RemoveEventHandler(bindable, a.handler);
				_attached.Remove(bindable);
			}
		}

		void OnEventTriggered(object sender, object e)
		{
			foreach (var action in Actions)
				action.DoInvoke(sender);
		}
	}

	public abstract class Behavior : BindableObject
	{
		internal Behavior(Type associatedType)
		{
			AssociatedType = associatedType;
		}

		protected Type AssociatedType { get; }

		internal void AttachTo(BindableObject bindable)
		{
			if (!AssociatedType.IsInstanceOfType(bindable))
				throw new InvalidOperationException("bindable not an instance of AssociatedType");
			OnAttachedTo(bindable);
		}

		internal void DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

		protected virtual void OnAttachedTo(BindableObject bindable) { }

		protected virtual void OnDetachingFrom(BindableObject bindable) { }
	}

	public abstract class Behavior<T> : Behavior where T : BindableObject
	{
		protected Behavior() : base(typeof(T)) { }

		protected override void OnAttachedTo(BindableObject bindable)
		{
			base.OnAttachedTo(bindable);
			OnAttachedTo((T)bindable);
		}

		protected virtual void OnAttachedTo(T bindable) { }

		protected override void OnDetachingFrom(BindableObject bindable)
		{
			OnDetachingFrom((T)bindable);
			base.OnDetachingFrom(bindable);
		}

		protected virtual void OnDetachingFrom(T bindable) { }
	}
}
