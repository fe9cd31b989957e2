/*
 * Contract for reporting on a long-running action. It exposes completion, cancellation and error
 * state through flags, and it raises progress, completion and cancellation events with typed
 * progress arguments.
 */
using System;

namespace Telvevio.Core
{
	public interface IAsyncProgress<T> where T : EventArgs
	{
		bool IsCompleted { get; }
		bool IsCanceled { get; }
		bool HasError { get; }
		string ErrorMessage { get; }
		void Run(Action action);
		void Report(T arg);
		void Complete();
		void Error(string message);
		void Cancel();
		void ThrowIfCanceled();

		event EventHandler<T> ProgressChanged;
		event EventHandler Completed;
		event EventHandler Canceled;
	}
}
