// Stand-in for RSDN.RusCurrency (the RSDN "sum in words" helper, served by no registry), used by
// 030_OpenXmlTemplateGenerators RaoReportGenerator: a whole amount of roubles written in Russian words.
using System;
using System.Collections.Generic;

namespace RSDN
{
	public static class RusCurrency
	{
		private static readonly string[] HundredWords = { "", "сто", "двести", "триста", "четыреста", "пятьсот", "шестьсот", "семьсот", "восемьсот", "девятьсот" };
		private static readonly string[] TenWords = { "", "", "двадцать", "тридцать", "сорок", "пятьдесят", "шестьдесят", "семьдесят", "восемьдесят", "девяносто" };
		private static readonly string[] TeenWords = { "десять", "одиннадцать", "двенадцать", "тринадцать", "четырнадцать", "пятнадцать", "шестнадцать", "семнадцать", "восемнадцать", "девятнадцать" };
		private static readonly string[] UnitWordsMale = { "", "один", "два", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };
		private static readonly string[] UnitWordsFemale = { "", "одна", "две", "три", "четыре", "пять", "шесть", "семь", "восемь", "девять" };

		// Forms for 1, 2-4 and 5+ of each group: units (roubles), thousands, millions, billions.
		private static readonly string[][] GroupForms = {
			new[] { "рубль", "рубля", "рублей" },
			new[] { "тысяча", "тысячи", "тысяч" },
			new[] { "миллион", "миллиона", "миллионов" },
			new[] { "миллиард", "миллиарда", "миллиардов" }
		};

		/// <summary>
		/// The amount in words with the currency unit, capitalised, e.g. 1234 → "Одна тысяча двести тридцать четыре рубля".
		/// Only roubles ("RUR", "RUB") are known.
		/// </summary>
		public static string StrRub (int sum, string currency)
		{
			if (currency != "RUR" && currency != "RUB")
				throw new ArgumentException ("Неизвестная валюта: " + currency, "currency");
			var words = new List<string> ();
			if (sum < 0)
				words.Add ("минус");
			long value = Math.Abs ((long)sum);
			if (value == 0) {
				words.Add ("ноль");
				words.Add (GroupForms [0] [2]);
			} else {
				var groups = new List<int> ();
				for (var rest = value; rest > 0; rest /= 1000)
					groups.Add ((int)(rest % 1000));
				for (int g = groups.Count - 1; g >= 0; g--) {
					var n = groups [g];
					if (n == 0 && g > 0)
						continue;
					AppendHundreds (words, n, g == 1);
					words.Add (GroupForms [g] [FormIndex (n)]);
				}
			}
			var text = string.Join (" ", words);
			return char.ToUpper (text [0]) + text.Substring (1);
		}

		private static void AppendHundreds (List<string> words, int n, bool female)
		{
			if (n / 100 > 0)
				words.Add (HundredWords [n / 100]);
			var tens = n % 100;
			if (tens >= 10 && tens < 20) {
				words.Add (TeenWords [tens - 10]);
				return;
			}
			if (tens / 10 > 0)
				words.Add (TenWords [tens / 10]);
			if (tens % 10 > 0)
				words.Add ((female ? UnitWordsFemale : UnitWordsMale) [tens % 10]);
		}

		private static int FormIndex (int n)
		{
			var tens = n % 100;
			if (tens >= 11 && tens <= 14)
				return 2;
			switch (n % 10) {
			case 1:
				return 0;
			case 2:
			case 3:
			case 4:
				return 1;
			default:
				return 2;
			}
		}
	}
}
