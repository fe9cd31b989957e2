using System;
using System.Collections.Generic;
using TrackInfoExCore;

namespace OpenXml.TemplateGenerators
{
    /// <summary>
    ///     Провайдер для генерации специальных отчётов по срезу данных журнала сборщика.
    /// </summary>
    public interface ICmsReportGenerator
    {
        /// <summary>
        ///     Устанавливает начальную дату действия отчета.
        /// </summary>
        /// <param name="date">Дата.</param>
        ICmsReportGenerator FromDate(DateTime date);

        /// <summary>
        ///     Устанавливает конечную дату действия отчета.
        /// </summary>
        /// <param name="date">Дата.</param>
        ICmsReportGenerator ToDate(DateTime date);

        /// <summary>
        ///     Устанавливает номер договора.
        /// </summary>
        /// <param name="agreementNum">Номер договора.</param>
        ICmsReportGenerator WithAgreementNum(string agreementNum);

        /// <summary>
        ///     Устанавливает дату договора.
        /// </summary>
        /// <param name="agreementDate">Дата договора.</param>
        ICmsReportGenerator WithAgreementDate(DateTime agreementDate);

        /// <summary>
        ///     Устанавливает сумму вознаграждения.
        /// </summary>
        /// <param name="rewaredSum">Сумма вознаграждения.</param>
        ICmsReportGenerator WithRewardSum(double rewaredSum);

        /// <summary>
        ///     Устанавливает коллекцию проигранных дорожек.
        /// </summary>
        /// <param name="playedTracks">Проигранные дорожки.</param>
        ICmsReportGenerator WithPlayedTracks(IEnumerable<TrackInfoReportDecorator> playedTracks);

        /// <summary>
        ///     Записать отчет в файл.
        /// </summary>
        void GenerateReport();
    }
}
