using System;

namespace TorroRen.CMS
{
    /// <summary>
    /// One play-log row as shown in the table.
    /// </summary>
    public class PlayLogViewModel
    {
        /// <summary>
        /// Название дизайна.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Начала дизайна.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Окончания дизайна.
        /// </summary>
        public DateTime EndDate { get; set; }
    }
}
