using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ElneLin.Common
{
	/// <summary>
	/// UnsavedChanges is true whenever ValueCurrent and ValueSaved differ by
	/// EqualityComparer&lt;T&gt;.Default, so reference types compare by their own Equals.
	/// </summary>
	public class ResettableProperty<T> : IResettableProperty
	{

		//backing field for ValueCurrent
		private T myValue;
		//List of PropertyNames that can trigger the PropertyChanged event
		private readonly List<string> myPropertyNames = new List<string>();

		public ResettableProperty(T factoryDefaultValue, string propertyName, params string[] additionalNames)
		{
			// A null or empty primary name throws, while null or empty additional names are
			// skipped without error.
			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentException("propertyName must not be empty or null.", nameof(propertyName));
			}

			PropertyName = propertyName;
			// The primary name is always first in the list, so it is the first name raised by
			// OnPropertyChanged.
			myPropertyNames.Add(propertyName);

			//Write all additionalNames that aren't empty or null to myPropertyNames
			foreach (var name in additionalNames)
			{
				if (!string.IsNullOrEmpty(name))
				{
					myPropertyNames.Add(name);
				}
			}

			// This goes through SetField, so the virtual OnPropertyChanged runs during
			// construction whenever the factory value differs from default(T).
			ValueCurrent = factoryDefaultValue;
			ValueSaved = factoryDefaultValue;
			ValueFactoryDefault = factoryDefaultValue;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string PropertyName { get; private set; }

		/// <summary>
		/// The currently set value as assigned by user or Load() from a saved configuration.
		/// </summary>
		public T ValueCurrent
		{
			get => myValue;
			set => SetField(ref myValue, value);
		}
		/// <summary>
		/// The last saved value that was committed with Save(), or otherwise has never been edited.
		/// </summary>
		public T ValueSaved { get; private set; }
		/// <summary>
		/// The value initialized by constructor, or otherwise set by the user as a default.
		/// </summary>
		public T ValueFactoryDefault { get; private set; }

		public bool UnsavedChanges => !EqualityComparer<T>.Default.Equals(ValueCurrent, ValueSaved);

		[Obsolete("SaveResettableOntoDefault is deprecated, please use Commit() instead.", true)]
		public void SaveResettableOntoDefault() => Commit();

		[Obsolete("ResetResettableToDefault is deprecated, please use Revert() instead.", true)]
		public void ResetResettableToDefault() => Revert();

		public void Commit()
		{
			ValueSaved = ValueCurrent;
			// ValueCurrent does not change here, so the event is raised explicitly; without it,
			// listeners would not see UnsavedChanges turn false.
			OnPropertyChanged();
		}

		/// <summary>
		/// This raises PropertyChanged only when the saved value differs from the current one.
		/// </summary>
		public void Revert() => ValueCurrent = ValueSaved;

		public void RevertToFactory() => ValueCurrent = ValueFactoryDefault;

		/// <summary>
		/// Assign a value directly to ValueSaved, bypassing Load/Save functions.
		/// </summary>
		/// <param name="value">Value to save</param>
		/// <param name="suppressNotification">False by default. If true, it will stop the INotifyPropertyChanged PropertyChanged event from firing.</param>
		public void SetAndCommit(T value, bool suppressNotification = false)
		{
			//Do not use ValueCurrent, this would cause PropertyChanged to fire twice
			myValue = value;
			ValueSaved = value;

			//Manual field setters do not automatically raise the PropertyChanged event
			if (!suppressNotification)
			{
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Sets ValueFactoryDefault, then sets ValueSaved and ValueCurrent to the same value unless suppressed.
		/// </summary>
		/// <param name="value">Value to set ValueFactoryDefault to.</param>
		public void SetFactoryDefault(T value, bool suppressValueCurrentOverwrite = false)
		{
			ValueFactoryDefault = value;
			if (!suppressValueCurrentOverwrite)
			{
				// ValueSaved is set before ValueCurrent so listeners reacting to the change
				// already see UnsavedChanges as false. With the overwrite suppressed, only the
				// factory value changes and no event fires.
				ValueSaved = value;
				ValueCurrent = value;
			}
		}

		protected bool SetField(ref T field, T value)
		{
			// Assigning an equal value returns false and raises nothing.
			if (EqualityComparer<T>.Default.Equals(field, value))
			{
				return false;
			}
			field = value;
			OnPropertyChanged();
			return true;
		}

		/// <summary>
		/// Invoke PropertyChanged with all of the PropertyNames included.
		/// This is always done regardless of who called PropertyChanged,
		/// because any time a ResettableProperty changes value, all PropertyNames should be updated.
		/// </summary>
		protected virtual void OnPropertyChanged()
		{
			// One event is raised per registered name, in insertion order; duplicate names are
			// kept and therefore raised more than once.
			foreach (var name in myPropertyNames)
			{
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
			}
		}

	}
}
