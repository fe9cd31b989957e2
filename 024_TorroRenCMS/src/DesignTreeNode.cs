/*
 * Wraps one track record (DesignData) as a tree node. The record is shared, not copied: the node
 * shows the track name, or the URN when there is no name. The node reads and writes its duration
 * straight through to the record's millisecond field.
 */
using System;

using DbLayer.DTO;

namespace TorroRen.CMS
{
    /// <summary>
    /// Узел данных о дизайне
    /// </summary>
    public class DesignTreeNode : BaseTreeNode
    {
        #region Fields

        private readonly DesignData _Design;

        #endregion Fields

        #region Constructors

        public DesignTreeNode(DesignData design) : base()
        {
            _Design = design;
            _Duration = TimeSpan.FromMilliseconds(design.DurationMs);
            // A null or empty TrackName falls back to the URN.
            _Name = string.IsNullOrEmpty(design.TrackName) ? design.URN : design.TrackName;
        }

        #endregion Constructors

        #region Properties

        public override TimeSpan Duration
        {
            get
            {
                // Re-read from the record on every get, so changes made to the shared DesignData
                // show up here and refresh the cached field.
                return _Duration = TimeSpan.FromMilliseconds(_Design.DurationMs);
            }
            set
            {
                _Duration = value;
                // The cast truncates fractional milliseconds, so 1500.7 ms is stored as 1500.
                _Design.DurationMs = (int)_Duration.TotalMilliseconds;
            }
        }

        public DesignData DesignData
        {
            get
            {
                return _Design;
            }
        }

        #endregion Properties
    }
}
