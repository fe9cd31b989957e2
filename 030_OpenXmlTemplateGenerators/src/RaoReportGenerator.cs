/*
 * Fills a bundled Excel template for an RAO report and saves it in place. The factory picks the
 * output path, and the constructor immediately replaces any file there with the template bytes.
 * The fluent setters store the period, reward sum and played tracks, and GenerateReport then opens
 * the file with ClosedXML. It replaces ${...} placeholders on Лист1, writes the reward as rubles
 * and kopecks, and inserts one row per track on Лист2. WithPlayedTracks must be called before
 * GenerateReport, which reads _playedTracks without a null check.
 */
using ClosedXML.Excel;
using OpenXml.TemplateGenerators.Properties;
using RSDN;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TrackInfoExCore;

namespace OpenXml.TemplateGenerators
{
    public static class RaoReportGeneratorFactory
    {
        public static ICmsReportGenerator GetGenerator(string fileName = null)
        {
            // A null or empty name falls back to "Отчет РАО.xlsx", a relative path resolved
            // against the current directory.
            return string.IsNullOrEmpty(fileName) ? new RaoReportGenerator() : new RaoReportGenerator(fileName);
        }
    }

    internal class RaoReportGenerator : ICmsReportGenerator
    {
        private const string DefaultReportFileName = "Отчет РАО.xlsx";

        private readonly string _fileName;

        /// <summary>
        /// Left at DateTime.MinValue unless FromDate is called; it also supplies the month and year
        /// in cell (3,36).
        /// </summary>
        private DateTime _fromDate;

        private IEnumerable<TrackInfoReportDecorator> _playedTracks;

        private double _rewardSum;

        private DateTime _toDate;

        /// <summary>
        ///     Инициализация нового экземпляра класса.
        /// </summary>
        public RaoReportGenerator() : this(DefaultReportFileName)
        {
        }

        /// <summary>
        ///     Инициализация нового экземпляра класса.
        /// </summary>
        /// <param name="fileName">Путь к файлу результата.</param>
        public RaoReportGenerator(string fileName)
        {
            _fileName = fileName;
            
            // Runs at construction, so the output path is overwritten with a fresh template even
            // if GenerateReport is never called.
            if(File.Exists(_fileName))File.Delete(_fileName);
            File.WriteAllBytes(_fileName, Resources.Template_Отчет_РАО);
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
            return this;
        }

        /// <summary>
        ///     Устанавливает дату договора.
        /// </summary>
        /// <param name="agreementDate">Дата договора.</param>
        public ICmsReportGenerator WithAgreementDate(DateTime agreementDate)
        {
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
            // OrderBy is deferred, so the caller's sequence is read later, when GenerateReport
            // counts and walks it, not here.
            _playedTracks = playedTracks.OrderBy(x => x.Title);

            return this;
        }

        /// <summary>
        ///     Записать отчет в файл.
        /// </summary>
        public void GenerateReport()
        {
            // Reopens the template written by the constructor; a second call would find the
            // placeholders already replaced.
            var workbook = new XLWorkbook(_fileName);
            var sheet1 = workbook.Worksheet("Лист1");
            var sheet2 = workbook.Worksheet("Лист2");

            var value = sheet1.Cell(14, 2).Value.ToString();
            // ToShortDateString follows the current culture, while the month name below is always
            // Russian.
            sheet1.Cell(14, 2).SetValue(value.Replace("${REPORT_FROM_DATE}", _fromDate.ToShortDateString()).Replace("${REPORT_TO_DATE}", _toDate.ToShortDateString()));
            value = sheet1.Cell(15, 2).Value.ToString();
            sheet1.Cell(15, 2).SetValue(value.Replace("${REPORT_DATE}", DateTime.Now.ToShortDateString()));
            value = sheet1.Cell(3, 36).Value.ToString();
            // GetMonthName returns the nominative form, so a March start gives "март <year> г".
            var monthName = CultureInfo.GetCultureInfo("ru-RU").DateTimeFormat.GetMonthName(_fromDate.Month);
            sheet1.Cell(3, 36).SetValue(value.Replace("${REPORT_MONTH_YEAR}", $"{monthName} {_fromDate.Year} г"));

            // "0.##" keeps at most two decimals and drops trailing zeros: in ru-RU, 1234.5 becomes
            // "1234,5" and splits into ["1234", "5"], while 1234 gives only ["1234"].
            var monetaryValues = _rewardSum.ToString("0.##", CultureInfo.CurrentCulture).Split(new[] { CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator }, StringSplitOptions.None);
            if (monetaryValues.Length > 0)
            {
                sheet1.Cell(19, 25).SetValue(monetaryValues[0]);
                // The int cast truncates toward zero, so 1234.5 passes 1234.
                sheet1.Cell(25, 11).SetValue(RusCurrency.StrRub((int)_rewardSum, "RUR"));
                if (monetaryValues.Length > 1)
                {
                    // Padding turns a single kopeck digit "5" into "50". When there is no
                    // fractional part, both kopeck cells keep their template content.
                    sheet1.Cell(19, 34).SetValue(monetaryValues[1].PadRight(2, '0'));
                    sheet1.Cell(25, 47).SetValue(monetaryValues[1].PadRight(2, '0'));
                }
            }

            var rowIndex = 8;
            // Count and the loop below each enumerate the deferred ordered sequence, so the source
            // is read twice.
            var totalTracks = _playedTracks.Count();
            if (totalTracks > 0)
            {
                // Inserting above row 8 pushes the template's row 8 and everything below it down.
                // For example, three tracks fill rows 8–10, and the old row 8 moves to row 11.
                sheet2.Row(rowIndex).InsertRowsAbove(totalTracks);
                foreach (var track in _playedTracks)
                {
                    sheet2.Cell(rowIndex, 1).SetValue(track.Title);
                    sheet2.Cell(rowIndex, 2).SetValue(string.IsNullOrEmpty(track.Compositor) ? "Не установлено" : track.Compositor);
                    sheet2.Cell(rowIndex, 3).SetValue("Не установлено");
                    sheet2.Cell(rowIndex, 4).SetValue(track.Count);
                    // Only the exact string "Vocal" maps to "песн."; anything else, including
                    // null, becomes "инстр.".
                    sheet2.Cell(rowIndex, 5).SetValue(track.TypeOfVocal == "Vocal" ? "песн." : "инстр.");
                    sheet2.Cell(rowIndex, 7).SetValue(track.Artist);

                    rowIndex++;
                }
            }

            // Sets the font color to black on every cell yielded by Лист2's Rows(), including the
            // newly inserted track rows.
            foreach (var xlCell in sheet2.Rows().SelectMany(xlRow => xlRow.Cells()))
            {
                xlCell.Style.Font.FontColor = XLColor.Black;
            }

            workbook.Save();
        }

        #endregion
    }
}
