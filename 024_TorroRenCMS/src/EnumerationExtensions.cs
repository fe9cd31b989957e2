/*
 * Bit-flag helpers for enums whose underlying type is int, done by unboxing to int. For any other
 * type the cast fails, so Has and Is return false while Add and Remove throw ArgumentException.
 * Example: flags 0101 with 0100 give Has true and Remove 0001.
 */
using System;

namespace TorroRen.CMS
{
    public static class EnumerationExtensions
	{
		public static bool Has<T>(this System.Enum type, T value) {
			try {
				return (((int)(object)type & (int)(object)value) == (int)(object)value);
			} catch {
				return false;
			}
		}

		public static bool Is<T>(this System.Enum type, T value) {
			try {
				return (int)(object)type == (int)(object)value;
			} catch {
				return false;
			}
		}

		public static T Add<T>(this System.Enum type, T value) {
			try {
				return (T)(object)((int)(object)type | (int)(object)value);
			} catch(Exception ex) {
				throw new ArgumentException(
					$"Could not append value from enumerated type '{typeof(T).Name}'.", ex);
			}
		}

		public static T Remove<T>(this System.Enum type, T value) {
			try {
				return (T)(object)((int)(object)type & ~(int)(object)value);
			} catch (Exception ex) {
				throw new ArgumentException(
					$"Could not remove value from enumerated type '{typeof(T).Name}'.", ex);
			}
		}
	}
}
