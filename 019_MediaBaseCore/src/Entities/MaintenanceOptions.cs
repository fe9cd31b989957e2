using System;

namespace MediaBase.Core.Entities
{
    /// <summary>
    /// Параметры обслуживания системы
    /// </summary>
    [Flags]
    public enum MaintenanceOptions
    {
        CheckMd5 = 0x00,         // проверка целостности данных
        FindLostTracks = 0x01,   // отсутствующие файлы
        FindExtraTracks = 0x02,  // избыточные файлы
        Recoding = 0x03,         // перекодирование
        
        /// <summary>
        /// With [Flags], the combined value is a bitwise OR. Here 0x00 | 0x01 | 0x02 | 0x03 works
        /// out to 0x03.
        /// </summary>
        Full = CheckMd5 | FindLostTracks | FindExtraTracks | Recoding
    }
}
