/*
 * Creates design records that link a media track to a bundle, and finds or creates reel bundles
 * backed by a media base. CheckAndCreateDesign looks up an existing design by URN. If none exists,
 * a private CreateDesign builds one, either from a media base TrackInfo or by hashing the local
 * file and reading its duration with TagLib. If one exists, CloneDesign copies it under the new
 * bundle ID. Both CreateDesign and CloneDesign insert into db.Designs, while CloneDesignBatch and
 * CloneDesignLocal only build objects in memory. ReelUtils.GetMediabaseBundle returns a reel and
 * its first design, or builds both from a media base track.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using DbLayer.DTO;
using DbLayer.Interface;
using Hyena;
using MediaBase.Core;
using MediaBase.Core.Entities;
using TagLib;

namespace DesignUtils
{
	public static class DesignUtils
	{
        /// <summary>
        /// Path marker that GetDesignURN cuts local file paths at, so URNs are relative to this
        /// folder.
        /// </summary>
        private const string BASE_DIRECTORY = @"mediadata";

		/// <summary>
		/// Добавляет в базу запись оформления трека для связки.
		/// Если оформление трека уже есть, добавляет его копию.
		/// </summary>
		/// <param name="bundleID">ID связки</param>
		public static DesignData CheckAndCreateDesign(IDatabase db, TrackInfo track, Guid bundleID)
		{
		    // Media base designs are keyed by the track's Guid text, the same value CreateDesign
		    // stores as URN.
		    var dsn = db.Designs.GetDesignByURN(track.Id.ToString());
			dsn = dsn == null ? CreateDesign(db, track, bundleID)
                    : CloneDesign(db, dsn, bundleID);
			return dsn;
		}

        public static DesignData CheckAndCreateDesign(IDatabase db, Uri mediaUri, Guid bundleID)
        {
            // The URN is derived from the path, so the same file under the marker folder maps to
            // the same design on every call.
            var urn = GetDesignURN(mediaUri.LocalPath);
            var dsn = db.Designs.GetDesignByURN(urn);
            dsn = dsn == null ? CreateDesign(db, mediaUri, urn, bundleID)
                    : CloneDesign(db, dsn, bundleID);
            // Added is set on the returned object after the insert call has already run, for both
            // new and cloned designs.
            dsn.Added = DateTime.Now;
            return dsn;
        }

	    /// <summary>
	    /// Nothing is inserted here; the caller must persist the returned copies. Each copy keeps
	    /// its source's DesignID and BundleOrder and takes the new bundleID.
	    /// </summary>
	    public static IEnumerable<DesignData> CloneDesignBatch(IDatabase db, IEnumerable<DesignData> designModel, Guid bundleID)
	    {
	        var newDsnList = new List<DesignData>();
	        foreach (var design in designModel)
	        {
	            var newDsn = new DesignData
	                        {
	                            BundleID = bundleID,
	                            BundleOrder = design.BundleOrder,
	                            Checksum = design.Checksum,
	                            DesignID = design.DesignID,
	                            DurationMs = design.DurationMs,
	                            URN = design.URN,
	                            TrackName = design.TrackName,
	                        };
	            newDsnList.Add(newDsn);
	        }

	        return newDsnList;
	    }

        public static DesignData CloneDesignLocal(DesignData designModel, Guid bundleID)
        {
            return new DesignData
            {
                BundleID = bundleID,
                BundleOrder = designModel.BundleOrder,
                Checksum = designModel.Checksum,
                DesignID = designModel.DesignID,
                DurationMs = designModel.DurationMs,
                URN = designModel.URN,
                TrackName = designModel.TrackName,

            };
        }

	    /// <summary>
	    /// The copy keeps the same DesignID, URN, checksum and duration; only BundleID changes
	    /// before the insert.
	    /// </summary>
	    public static DesignData CloneDesign(IDatabase db, DesignData designModel, Guid bundleID)
		{
			var newDsn = new DesignData
			             	{
			             		BundleID = bundleID,
			             		BundleOrder = designModel.BundleOrder,
			             		Checksum = designModel.Checksum,
			             		DesignID = designModel.DesignID,
			             		DurationMs = designModel.DurationMs,
			             		URN = designModel.URN,
			             		TrackName = designModel.TrackName,

			             	};
			db.Designs.Insert(newDsn);
			return newDsn;
		}

		public static string GetDesignURN(string localpath)
		{
            // The search is ordinal and case-sensitive and uses the first match; the +1 skips the
            // separator after the marker. Example: "C:\x\mediadata\music\a.mp3" gives
            // "music\a.mp3", and a path without the marker gives just "a.mp3".
            var designUrn = localpath.IndexOf(BASE_DIRECTORY, System.StringComparison.Ordinal) >= 0
                    ? localpath.Substring(localpath.IndexOf(BASE_DIRECTORY, System.StringComparison.Ordinal) + BASE_DIRECTORY.Length + 1)
                                          : Path.GetFileName(localpath);
            // Backslashes become forward slashes, so "music\a.mp3" is stored as "music/a.mp3".
            designUrn = designUrn.Replace("\\", "/");
            return designUrn;
		}

		private static DesignData CreateDesign(IDatabase db, TrackInfo track, Guid bundleID)
		{
		    var model = new DesignData
                            {
                                BundleID = bundleID,
                                BundleOrder = 0,
                                Checksum = track.Md5,
                                DesignID = Guid.NewGuid(),
                                DurationMs = (int)track.Duration.Value.TotalMilliseconds,
                                URN = track.Id.ToString()
                            };
            // Name fallback order: with no title the file name is used, with a title but no artist
            // the title alone is used, otherwise "Band - Song" for Artist "Band" and Title "Song".
            if (string.IsNullOrWhiteSpace(track.Title))
                model.TrackName = track.FileName;
            else if (string.IsNullOrWhiteSpace(track.Artist))
                model.TrackName = track.Title;
            else
                model.TrackName = track.Artist + " - " + track.Title;
            db.Designs.Insert(model);
		    return model;
		}

        private static DesignData CreateDesign(IDatabase db, Uri file, string urn, Guid bundleID)
        {
            String hashMd5 = null;
            // The stream is closed before TagLib opens the same file. A missing or locked file
            // throws here, before anything is inserted.
            using (var fs = new FileStream(file.LocalPath, FileMode.Open, FileAccess.Read))
            {
                hashMd5 = CryptoUtil.Md5EncodeStream(fs);
            }
            var model = new DesignData
            {
                BundleID = bundleID,
                BundleOrder = 0,
                Checksum = hashMd5,
                DesignID = Guid.NewGuid(),
                URN = urn,
                TrackName = Path.GetFileName(file.LocalPath)
            };
            try
            {
                // Any failure to read tags or duration is caught so the design is still inserted.
                using (var media = TagLib.File.Create(file.LocalPath))
                {
                    model.DurationMs = (int)media.Properties.Duration.TotalMilliseconds;
                }
            }
            catch (Exception)
            {
                // Fixed fallback duration used when TagLib cannot read the file.
                model.DurationMs = 10001;
            }
            db.Designs.Insert(model);
            return model;
        }

        private static string NormalizeFName(string data)
        {
            int slashIdx = data.LastIndexOf('/');
            int realEndIndex = data.Length - 2;
            data = data.Remove(realEndIndex, 2);
            return data.Substring(slashIdx + 1);
        }
    }

    public static class ReelUtils
    {
        /// <summary>
        /// Ищет связку-ролик с указанным URN; если она есть, возвращает её и первое оформление связки.
        /// Иначе пытается найти трек в MediaBase с указанным URN.
        /// Если трек отыскался в медиабазе, - создает для него связку с указанным именем
        /// и добавляет оформление трека.
        /// Если трек в медиабазе не найден - бросает исключение.
        /// Если Guid сконвертировать не удалось - возвращает null.
        /// </summary>
        /// <param name="db">База данных xmlfactory</param>
        /// <param name="mb">Медиабаза</param>
        /// <param name="urn">URN Трека</param>
        /// <param name="design">Оформление для трека</param>
        public static BundleData GetMediabaseBundle(IDatabase db, MediaBaseClient mb, string urn, string name,
                                                           out DesignData design)
        {
            var bndl = db.Bundles.GetReelByUrn(urn);
            if (bndl == null)
            {
                Guid metaID;
                // A URN that is not a Guid ends with a null bundle and a null design, with no
                // exception and no insert.
                if (Guid.TryParse(urn, out metaID))
                {
                    var meta = mb.GetTrack(metaID);
                    if (meta != null)
                    {
                        bndl = new BundleData
                        {
                            BundleID = Guid.NewGuid(),
                            Archived = false,
                            IsReel = true,
                            Shuffle = false,
                            Name = name,
                            BasePlaylistID = Guid.Empty
                        };
                        // Only the ID and name reach the database; the other fields exist only on
                        // the returned object.
                        db.Bundles.InsertReel(bndl.BundleID, bndl.Name);

                        // The design is created or cloned under the new reel, keyed by the track's
                        // Id.
                        design = DesignUtils.CheckAndCreateDesign(db, meta, bndl.BundleID);
                    }
                    else
                        throw new ApplicationException(string.Format("Нет трека в медиабазе: {0}", urn));
                }
                else
                    design = null;
            }
            else
            {
                // May be null if the reel has no designs; "first" follows whatever order the
                // repository returns.
                design = db.Designs.GetDesignsByBundle(bndl.BundleID).FirstOrDefault();
            }

            return bndl;
        }
    }
}
