/*
 * Reports whether a search string appears in any of ten TrackInfo fields, comparing against each
 * field's lowercased value in turn.
 */
using System;
using MediaBase.Core.Entities;
namespace TorroRen.CMS
{
	public static class TrackExtensions
	{
		/// <summary>
		/// Only the field values are lowercased, so text must already be lowercase to match: "Rock"
		/// never matches Genre "rock". Null or whitespace fields are skipped, and the first field
		/// that contains text returns true.
		/// </summary>
		public static bool ContainsText(this TrackInfo track,string text)
		{
			if (string.IsNullOrWhiteSpace(track.Title) || !track.Title.ToLower().Contains(text))
			{
				if (string.IsNullOrWhiteSpace(track.Artist) || !track.Artist.ToLower().Contains(text))
				{
					if (string.IsNullOrWhiteSpace(track.Album) || !track.Album.ToLower().Contains(text))
					{
						if (string.IsNullOrWhiteSpace(track.Compositor) || !track.Compositor.ToLower().Contains(text))
						{
							if (string.IsNullOrWhiteSpace(track.Remixer) || !track.Remixer.ToLower().Contains(text))
							{
								// Year has no blank check and is always compared through its
								// string form.
								if (!track.Year.ToString().ToLower().Contains(text))
								{
									if (string.IsNullOrWhiteSpace(track.Genre) || !track.Genre.ToLower().Contains(text))
									{
										if (string.IsNullOrWhiteSpace(track.Mood) || !track.Mood.ToLower().Contains(text))
										{
											if (string.IsNullOrWhiteSpace(track.Tempo) || !track.Tempo.ToLower().Contains(text))
											{
												if (string.IsNullOrWhiteSpace(track.FileName) || !track.FileName.ToLower().Contains(text))
												{
													// Reached only when none of the ten fields contains
													// text.
													return false;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return true;
		}
	}
}
