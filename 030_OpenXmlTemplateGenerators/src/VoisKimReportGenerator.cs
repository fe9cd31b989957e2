using ClosedXML.Excel;
using OpenXml.TemplateGenerators.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TrackInfoExCore;

namespace OpenXml.TemplateGenerators
{
    public static class VoisKimReportGeneratorFactory
    {
        public static ICmsReportGenerator GetGenerator(string fileName = null)
        {
            return string.IsNullOrEmpty(fileName) ? new VoisKimReportGenerator() : new VoisKimReportGenerator(fileName);
        }
    }

    /// <summary>
    /// Fills the bundled VOIS KIM template, which has a single sheet "Лист1" holding both the
    /// header and the track list.
    /// </summary>
    internal class VoisKimReportGenerator : ICmsReportGenerator
    {
        private const string DefaultReportFileName = "Отчет ВОИС КИМ.xlsx";

        private readonly string _fileName;

        /// <summary>
        /// If no agreement number is set, cell (2,1) gets blanks for both the number and the
        /// agreement date.
        /// </summary>
        private DateTime _agreementDate = DateTime.MinValue;

        private string _agreementNum = string.Empty;

        private DateTime _fromDate;

        private IEnumerable<TrackInfoReportDecorator> _playedTracks;

        private double _rewardSum;

        private DateTime _toDate;

        /// <summary>
        ///     Инициализация нового экземпляра класса.
        /// </summary>
        public VoisKimReportGenerator() : this(DefaultReportFileName)
        {
        }

        /// <summary>
        ///     Инициализация нового экземпляра класса.
        /// </summary>
        /// <param name="fileName">Путь к файлу результата.</param>
        public VoisKimReportGenerator(string fileName)
        {
            // Any existing file at this path is replaced with a fresh copy of the template.
            // GenerateReport opens and saves that copy, so one instance gives one report.
            _fileName = fileName;

            if (File.Exists(_fileName)) File.Delete(_fileName);
            File.WriteAllBytes(_fileName, Resources.Template_Отчет_ВОИС_КИМ);
        }

        #region ICmsReportGenerator API methods

        /// <summary>
        ///     Устанавливает начальную дату действия отчета.
        /// </summary>
        /// <param name="date">Дата.</param>
        public ICmsReportGenerator FromDate(DateTime date)
        {
            _fromDate = date;
            return this;
        }

        /// <summary>
        ///     Устанавливает конечную дату действия отчета.
        /// </summary>
        /// <param name="date">Дата.</param>
        public ICmsReportGenerator ToDate(DateTime date)
        {
            _toDate = date;
            return this;
        }

        /// <summary>
        ///     Устанавливает номер договора.
        /// </summary>
        /// <param name="agreementNum">Номер договора.</param>
        public ICmsReportGenerator WithAgreementNum(string agreementNum)
        {
            _agreementNum = agreementNum;

            return this;
        }

        /// <summary>
        ///     Устанавливает дату договора.
        /// </summary>
        /// <param name="agreementDate">Дата договора.</param>
        public ICmsReportGenerator WithAgreementDate(DateTime agreementDate)
        {
            _agreementDate = agreementDate;

            return this;
        }

        /// <summary>
        ///     Устанавливает сумму вознаграждения.
        /// </summary>
        /// <param name="rewaredSum">Сумма вознаграждения.</param>
        public ICmsReportGenerator WithRewardSum(double rewaredSum)
        {
            _rewardSum = rewaredSum;

            return this;
        }

        /// <summary>
        ///     Устанавливает коллекцию проигранных дорожек.
        /// </summary>
        /// <param name="playedTracks">Проигранные дорожки.</param>
        public ICmsReportGenerator WithPlayedTracks(IEnumerable<TrackInfoReportDecorator> playedTracks)
        {
            // Deferred ordering means the source is enumerated at Count() and again in the loop,
            // so it must be re-enumerable.
            _playedTracks = playedTracks.OrderBy(x => x.Title);

            return this;
        }

        /// <summary>
        ///     Записать отчет в файл.
        /// </summary>
        public void GenerateReport()
        {
            var workbook = new XLWorkbook(_fileName);
            var sheet1 = workbook.Worksheet("Лист1");

            var value = sheet1.Cell(2, 1).Value.ToString();
            // The number and the date are substituted together when a number was given; without
            // one both are left as blanks to fill in by hand.
            if (!string.IsNullOrEmpty(_agreementNum))
            {
                sheet1.Cell(2, 1).SetValue(value.Replace("${AGREEMENT_NUM}", _agreementNum).Replace("${AGREEMENT_DATE}", _agreementDate.ToShortDateString()));
            }
            else
            {
                sheet1.Cell(2, 1).SetValue(value.Replace("${AGREEMENT_NUM}", "____").Replace("${AGREEMENT_DATE}", "____"));
            }
            value = sheet1.Cell(4, 1).Value.ToString();
            sheet1.Cell(4, 1).SetValue(value.Replace("${REPORT_DATE}", DateTime.Now.ToShortDateString()));
            value = sheet1.Cell(6, 1).Value.ToString();
            sheet1.Cell(6, 1).SetValue(value.Replace("${FROM_DATE}", _fromDate.ToShortDateString()).Replace("${TO_DATE}", _toDate.ToShortDateString()));
            value = sheet1.Cell(10, 1).Value.ToString();
            // The cast truncates toward zero, so 1234.567 gives 1234 roubles.
            var rubs = (int)_rewardSum;
            // Adding 0.005 before scaling rounds to the nearest kopeck. For 1234.567, (0.567 +
            // 0.005) * 100 = 57.2, which gives 57 kopecks.
            var kops = (int)((_rewardSum - rubs + 0.005) * 100);
            sheet1.Cell(10, 1).SetValue(value.Replace("${REWARD_SUM_RUB}", rubs.ToString()).Replace("${REWARD_SUM_KOP}", kops.ToString()));

            // Row 14 is the first row of the track table in the template.
            var rowIndex = 14;
            var totalTracks = _playedTracks.Count();
            if (totalTracks > 0)
            {
                // Room is made for all tracks before they are written, so rows below the table
                // shift down rather than being overwritten. An empty list leaves the template as
                // it is.
                sheet1.Row(rowIndex).InsertRowsAbove(totalTracks);
                foreach (var track in _playedTracks)
                {
                    sheet1.Cell(rowIndex, 1).SetValue(track.Title);
                    sheet1.Cell(rowIndex, 2).SetValue(string.IsNullOrEmpty(track.Compositor) ? "Не установлено" : track.Compositor);
                    sheet1.Cell(rowIndex, 3).SetValue(track.Artist);
                    sheet1.Cell(rowIndex, 4).SetValue("Не установлено");
                    sheet1.Cell(rowIndex, 5).SetValue(track.Count);

                    rowIndex++;
                }
            }

            workbook.Save();
        }

        #endregion
    }
}
