/*
 * Connects one context path to local listeners. Init registers with Context.RegisterListener and
 * keeps a copy of the node's value, OnValueChanged refreshes that copy and forwards it, and
 * SetPath or SetContext move the registration. OnDestroy must be called to remove the context
 * listener.
 */
using UnityEngine;
using System;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.Core
{
	public class BindingObject
	{
		public bool isInited { get; private set; }
		public string path;

		Action<object> OnValueChangedEvent;

		private Context targetContext;
		private object value;

		public void Init(string path, Context context)
		{
			this.path = path;
			this.targetContext = context;
			this.value = targetContext.RegisterListener(this.path, this.OnValueChanged);
			isInited = true;
		}

		public void OnDestroy()
		{
			targetContext.DeregisterListener(this.path, this.OnValueChanged);
		}

		public void SetPath(string path)
		{
			// The old path is deregistered before it is overwritten, so the node at the previous
			// path stops calling this object.
			targetContext.DeregisterListener(this.path, this.OnValueChanged);
			this.path = path;
			value = targetContext.RegisterListener(this.path, this.OnValueChanged);
		}

		public void SetContext(Context context)
		{
			targetContext.DeregisterListener(this.path, this.OnValueChanged);
			this.targetContext = context;
			value = targetContext.RegisterListener(this.path, this.OnValueChanged);
		}

		public object GetValue()
		{
			return value;
		}

		public T GetValue<T>()
		{
			try
			{
				if (value == null) return default(T);
				return (T)GetValue(typeof(T));
			}
			catch (InvalidCastException) { throw new InvalidCastException(string.Format("Can't cast value '{0}' of binding '{1}' to type '{2}'",
				value, path, typeof(T))); }
		}


		/// <summary>
		/// Null gives the type's default, such as 0 for int. Otherwise Convert.ChangeType does the
		/// conversion, turning "42" into 42, and a failed conversion is logged through DBLogger and
		/// returns null.
		/// </summary>
		public object GetValue(Type type)
		{
			if (value == null)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			try
			{
				return Convert.ChangeType(value, type);
			}
			catch (Exception error)
			{
				DBLogger.LogWarning(error.Message);
			}
			return null;
		}

		protected void OnValueChanged(object value)
		{
			this.value = value;

			if (OnValueChangedEvent != null)
			{
				OnValueChangedEvent(value);
			}

		}

		public void RegisterValueChangedListener(Action<object> onValueChanged)
		{
			// Invokes every registered listener with the current value, not only the new one, so
			// existing listeners get a repeat call.
			OnValueChangedEvent += onValueChanged;
			if (OnValueChangedEvent != null)
				OnValueChangedEvent(value);
		}

		public void DeregisterValueChangedListener(Action<object> onValueChanged)
		{
			OnValueChangedEvent -= onValueChanged;
		}
	}
}
