/*
 * Rate-limiter contract: TryProcess answers for an amount, and Unlimited flags a limiter without a
 * cap.
 */
namespace TorroRen.RateLimiters
{
	public interface IRateLimiter
	{
		bool TryProcess(int amount);

		bool Unlimited { get; }
	}
}
