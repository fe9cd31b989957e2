namespace Telvevio.Core
{
	using System;

	/// <summary>
	/// Предоставлет поддержку операций очистки нативных ресурсов, которые освобождаются сборщиком мусора (<see cref="GC"/>), и ресурсов, разработанных для явного освобождения.
	/// </summary>
	/// <remarks>
	/// Этот объект не поддерживает модель оповещения об изменении свойств INotifyPropertyChanged. 
	/// Для оповещения об изменении свойств используйте NotificationDisposableObject.
	/// </remarks>
	[Serializable]
	public abstract class DisposableObject : IDisposable
	{
		#region Implementation of IDisposable

		/// <summary>
		/// Once true, ThrowIfDisposed throws and further Dispose or finalizer calls do nothing.
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Проверяет, не был ли объект удален.
		/// </summary>
		/// <exception cref="T:System.ComponentModel.ObjectDisposedException">
		/// Этот объект был удален.
		/// </exception>
		protected void ThrowIfDisposed()
		{
			if (this._disposed)
			{
				throw new ObjectDisposedException(this.GetType().Name);
			}
		}

		/// <summary>
		/// Освобождает неуправляемые и управляемые ресурсы объекта <see cref="DisposableObject"/>.
		/// </summary>
		/// <param name="disposing">Значение true — означает, что данный метод запускается непосредственно из кода, и значение false — если вызывается из завершающих устройств.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Overrides should call this base method so the object reads as disposed when they
			// finish.
			this._disposed = true;
		}

		/// <summary>
		/// Освобождает все неуправляемые ресурсы, используемые объектом <see cref="DisposableObject"/>.
		/// </summary>
		public void Dispose()
		{
			if (!this._disposed)
			{
				this.Dispose(true);
				// After an explicit Dispose the finalizer never runs, so Dispose(false) is not
				// reached.
				GC.SuppressFinalize(this);

				this._disposed = true;
			}
		}

		/// <summary>
		/// Финализирует экземпляр класса <see cref="DisposableObject"/>.
		/// </summary>
		~DisposableObject()
		{
			if (!this._disposed)
			{
				// The finalizer passes false, so overrides must not touch other managed objects on
				// this path.
				this.Dispose(false);

				this._disposed = true;
			}
		}

		#endregion
	}
}
