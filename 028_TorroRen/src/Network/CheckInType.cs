/*
 * Three check-in levels, Minimal, Core and Full, numbered 0 to 2.
 */
namespace TorroRen.Network
{
	public enum CheckInType { Minimal, Core, Full }
}
