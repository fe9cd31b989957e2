/*
 * Builds the internal model behind its public interface, passing all arguments straight to the
 * constructor, so callers never see the concrete class.
 */
using System;
using System.Collections.Generic;
using DbLayer.Interface;
using MediaBase.Core;
using MediaBase.Core.Entities;

namespace MediaBaseCommander
{
	public static class MediaBaseCommanderModelCreator
	{
		public static IMediaBaseCommanderModel GetModel(IEnumerable<Guid> urns, Guid playlistIdGuid, IDatabase db, MediaBaseClient mb, FilterCriteria defaultCriteria = null)
		{
			return new MediaBaseCommanderModel(urns, playlistIdGuid, db, mb, defaultCriteria);
		}
	}
}
