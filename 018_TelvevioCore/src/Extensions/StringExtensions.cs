/*
 * Path and file-name text helpers. RemoveInvalidChars splits a path into its directory and file
 * name, replaces the characters that are invalid in each part with underscores, maps accented
 * letters to plain ones, and then recombines the parts. ReplaceInvalidChars sanitizes a single
 * string with a chosen replacement character, and it uses ReplaceSlash for the final step.
 * ContainsInvalidChars checks the same character sets plus both slashes without changing anything.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Telvevio.Core.Extensions
{
	public static class StringExtensions
	{
		/// <summary>
		/// Paired by index with DiacriticCharsSubstitute: the character at position i is replaced
		/// by the substitute at position i.
		/// </summary>
		private static string DiacriticChars =
			"ŠŒŽšœžŸ¥µÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖØÙÚÛÜÝßàáâãäåæçèéêëìíîïðñòóôõöøùúûüýÿ";

		private static string DiacriticCharsSubstitute =
			"SOZsozYYuAAAAAAACEEEEIIIIDNOOOOOOUUUUYsaaaaaaaceeeeiiiionoooooouuuuyy";

		public static string RemoveInvalidChars(this string path)
		{
			// A null or whitespace path throws, unlike ReplaceInvalidChars, which returns such
			// input unchanged.
			if (string.IsNullOrWhiteSpace(path))
			{
				throw new ArgumentNullException("path");
			}

			// GetDirectoryName can return null, for example for a root path, so it falls back to
			// an empty directory part.
			var directory = Path.GetDirectoryName(path) ?? string.Empty;

			var destFolder = string.IsNullOrWhiteSpace(directory)
				? new StringBuilder()
				: Path.GetInvalidPathChars()
						.Aggregate(new StringBuilder(directory), (current, invalidPathChar) => current.Replace(invalidPathChar, '_'));

			var fileName = Path.GetFileName(path);

			// For example, a file name "a<b.txt" becomes "a_b.txt", because '<' is an invalid
			// file-name character.
			var destFile = string.IsNullOrWhiteSpace(fileName) ? new StringBuilder() : Path.GetInvalidFileNameChars()
				.Aggregate(new StringBuilder(fileName), (current, invalidFileNameChar) => current.Replace(invalidFileNameChar, '_'));

			// Transliteration runs after invalid-character replacement and applies to both the
			// directory part and the file part.
			for (var i = 0; i < DiacriticChars.Length; i++)
			{
				destFolder.Replace(DiacriticChars[i], DiacriticCharsSubstitute[i]);
				destFile.Replace(DiacriticChars[i], DiacriticCharsSubstitute[i]);
			}


			return Path.Combine(destFolder.ToString(), destFile.ToString());
		}
		public static string ReplaceInvalidChars(this string text, char value = '_')
		{
			if (string.IsNullOrWhiteSpace(text))
				return text;

			// Each pass also trims, so leading and trailing spaces are removed as well.
			text = Path.GetInvalidPathChars().Aggregate(text, (current, invalidChar) =>
				current.Replace(invalidChar, value)).Trim();

			text = Path.GetInvalidFileNameChars().Aggregate(text, (current, invalidChar) =>
				current.Replace(invalidChar, value)).Trim();

			// Slashes always become "_", even when a different value is passed as the replacement.
			text = text.ReplaceSlash("_");

			return text;
		}
		public static bool ContainsInvalidChars(this string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return false;

			// Both slashes are checked explicitly, in addition to the platform's invalid character
			// sets.
			return text.Intersect(Path.GetInvalidFileNameChars()).Any() ||
				   text.Intersect(Path.GetInvalidPathChars()).Any() ||
				   text.Contains(@"\") || text.Contains(@"/");
		}
		public static string ReplaceSlash(this string text, string value)
		{
			// Null text throws a NullReferenceException, because there is no guard before Replace.
			return text.Replace("/", value).Replace(@"\", value);
		}
	}
}
