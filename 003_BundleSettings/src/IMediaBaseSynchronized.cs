using MediaBase.Core;

namespace BundleSettings
{
	/// <summary>
	///     Класс, синхронизирующий данные c <see cref="IMediaBaseClient"/>
	/// </summary>
	public interface IMediaBaseSynchronized
	{
		/// <summary>
		/// Client this model keeps its data in sync with.
		/// </summary>
		IMediaBaseClient MediaBase { get; }
	}
}
