/*
 * Holds a tree node and a non-null list of bundle IDs, plus a player node that can be set later;
 * HaveSelectedPlayer reports whether it has been set.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO;

namespace TorroRen.CMS
{
	public class BundleClipboard
	{
		public BundleClipboard (PointTreeNode node, List<Guid> bundles)
		{
			if (node == null)
				throw new ArgumentNullException ("node");
			if (bundles == null)
				throw new ArgumentNullException ("bundles");
			Node = node;
			Bundles = bundles;
		}

		public PointTreeNode Player { get; set; }

		public bool HaveSelectedPlayer {
			get { return Player != null; }
		}

		public PointTreeNode Node { get; }

		public List<Guid> Bundles { get; }
	}
}
