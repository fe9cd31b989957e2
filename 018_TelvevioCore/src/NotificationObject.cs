namespace Telvevio.Core
{
	using System;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;

	using Extensions;

	/// <summary>
	/// Предоставляет базовую реализацию интерфейса <see cref="INotifyPropertyChanged"/> для последующих производных классов.
	/// Используется для реализации модели данных с оповещениями об изменении свойств.
	/// </summary>
	[Serializable]
	public abstract class NotificationObject : INotifyPropertyChanged
	{
		#region Implementation of INotifyPropertyChanged

		/// <summary>
		/// Происходит при изменении свойства модели данных.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Protected Methods

		/// <summary>
		/// Вызывает событие <see cref="PropertyChanged"/> для оповещения интегрированного клиента об изменении свойства модели данных.
		/// </summary>
		/// <param name="propertyName">Имя свойства модели данных.</param>
		protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
		{
			OnPropertyChanged(propertyName);
		}

		/// <summary>
		/// Вызывает событие <see cref="PropertyChanged"/> и задаёт целевой объект на основе текущего
		/// если значения и объекта или свойства различаются независимо от одного другого.
		/// </summary>
		/// <param name="source">Источник значения</param>
		/// <param name="target">Значение свойства, которое необходимо изменить</param>
		/// <param name="propertyName">Имя свойства модели данных</param>
		protected virtual void SetValue<T>(T source, ref T target, [CallerMemberName] string propertyName = null)
		{
			// The event fires only when Equals reports a difference between old and new value.
			if (this.SetValueTo(source, ref target))
			{
				OnPropertyChanged(propertyName);
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			if (string.IsNullOrEmpty(propertyName))
			{
				// An empty name is also rejected, so a single notification for all properties
				// cannot be sent this way.
				throw new ArgumentNullException("propertyName", "Не задано имя свойства");
			}

			// The handler is copied to a local so the last subscriber leaving between the check
			// and the call cannot cause a null call.
			var eh = this.PropertyChanged;

			if (eh != null)
			{
				eh(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Устанавливает значение равным другому значению, только если две 
		/// значения отличаются от друг друга, в зависимости от объекта или свойства, соответственно
		/// </summary>
		/// <param name="source">Источник присваиваемого значения</param>
		/// <param name="target">Целевое значение</param>
		/// <returns>Флаг изменения значения свойства</returns>
		public bool SetValueTo<T>(T source, ref T target)
		{
			// object.Equals handles null on either side; two nulls count as unchanged.
			bool changed = !Equals(target, source);

			// The target is assigned even when equal, so an equal but different instance is stored
			// silently.
			target = source;

			return changed;
		}

		#endregion
	}
}
