namespace Telvevio.Core
{
	using System;

	/// <summary>
	/// Содержит аргументы события состояния процесса выполнения операции
	/// </summary>
	public sealed class AsyncProgressEventArgs : EventArgs
	{
		#region Public Properties

		/// <summary>
		/// Возвращает или задаёт текстовое сообщение состояния процесса выполнения операции
		/// </summary>
		public string Message { get; private set; }

		/// <summary>
		/// Возвращает или задаёт текущий процент выполнения
		/// </summary>
		public int Percent { get; private set; }

		/// <summary>
		/// Возвращает или задаёт номер итерации операции
		/// </summary>
		public int NumberIteration { get; private set; }

		/// <summary>
		/// Возвращает или задаёт общее кол-во итераций в операции
		/// </summary>
		public int TotalIterations { get; private set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="AsyncProgressEventArgs"/>
		/// </summary>
		/// <param name="message">Текстовое сообщение состояния выполнения операции</param>
		/// <param name="percent">Процент прогресса выполнения операции</param>
		public AsyncProgressEventArgs(string message, int percent) : this(message, percent, 0, 0)
		{
			
		}

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="AsyncProgressEventArgs"/>
		/// </summary>
		/// <param name="message">Текстовое сообщение состояния выполнения операции</param>
		/// <param name="percent">Процент прогресса выполнения операции</param>
		/// <param name="total">Общее кол-во итераций в операции</param>
		/// <param name="number">Номер итерации в операции</param>
		public AsyncProgressEventArgs(string message, int percent, int number, int total)
		{
			// Only a null message is rejected; an empty one is accepted. Percent, number and total
			// are stored without range checks.
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			this.Message = message;

			this.Percent = percent;

			// Parameter order is number, then total. The two-argument constructor sets both to 0.
			this.NumberIteration = number;

			this.TotalIterations = total;
		}

		#endregion
	}
}
