using System;

namespace DbLayer.DTO.Players
{
	/// <summary>
	/// Full player record as stored; End and ExpireDate are kept as long values, not DateTime.
	/// </summary>
	public class PlayerInfo
	{
		public Guid PlayerID;
		public string HardwareID;
		public string APIVersion;
		public string MAC;
		public string IPAddress;
		/// <summary>
		/// Registered and LastSeen are DateTime values, while End and ExpireDate are long numbers.
		/// </summary>
		public DateTime Registered;
		public DateTime LastSeen;
		public System.Guid PointsTreeID;
		public string Name;
		public System.Guid FaceID;
		/// <summary>
		/// The expiry date is a long number, not a DateTime.
		/// </summary>
		public long End;
		public string LicenseKey;
		public long ExpireDate;
		public System.Guid ClientID;
        public string Email;
		/// <summery>
		/// Не отображать данные плеера в формах отчетов.
		/// </summery>
		public bool ReportDisabled;
		/// <summery>
		/// Состояние плеера.
		/// </summery>
		/// <example>Запущен, стоит на паузе или заблокирован администратором.</example>
		public int State;
		/// <summery>
		/// Тип авторских прав на музыку плеера. Идентификатор функции ведения баланса.
		/// </summery>		
		public Guid CopyrightTypeId;
		/// <summery>
		/// Начислено за правообладателя.
		/// </summery>
		public decimal PayoutRightsSum;
		/// <summery>
		/// Начислено за плеер.
		/// </summery>
		public decimal PayoutPlayerSum;
	}
}
