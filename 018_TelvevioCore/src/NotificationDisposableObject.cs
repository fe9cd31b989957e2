namespace Telvevio.Core
{
	using System;

	/// <summary>
	/// Предоставлет поддержку операций очистки нативных ресурсов, которые освобождаются сборщиком мусора (<see cref="GC"/>) и ресурсов, разработанных для явного освобождения и поддерживает оповещения 
	/// об изменении свойств модели данных объекта.
	/// </summary>
	[Serializable]
	public abstract class NotificationDisposableObject : NotificationObject, IDisposable
	{
		#region Implementation of IDisposable

		/// <summary>
		/// Same disposal rules as DisposableObject, repeated here because this class derives from
		/// NotificationObject.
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
		/// Освобождает неуправляемые и управляемые ресурсы объекта <see cref="NotificationDisposableObject"/>.
		/// </summary>
		/// <param name="disposing">Значение true — означает, что данный метод запускается непосредственно из кода, и значение false — если вызывается из завершающих устройств.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Overrides, such as the one in Logger, call this base method last so the flag is set
			// after their own cleanup.
			this._disposed = true;
		}

		/// <summary>
		/// Освобождает все неуправляемые ресурсы, используемые объектом <see cref="NotificationDisposableObject"/>.
		/// </summary>
		public void Dispose()
		{
			if (!this._disposed)
			{
				this.Dispose(true);

				// After an explicit Dispose the finalizer is skipped, so Dispose(false) never
				// follows Dispose(true).
				GC.SuppressFinalize(this);

				this._disposed = true;
			}
		}

		/// <summary>
		/// Финализирует экземпляр класса <see cref="NotificationDisposableObject"/>.
		/// </summary>
		~NotificationDisposableObject()
		{
			if (!this._disposed)
			{
				// The finalizer passes false; overrides must not use other managed objects on this
				// path.
				this.Dispose(false);

				this._disposed = true;
			}
		}

		#endregion
	}
}
