/*
 * Event sources stored as integers: UserAccounts 1, Players 2, Bundles 3.
 */
namespace CMSMySQLLayer.Logging
{
	using System.ComponentModel;

	public enum CmsEventSource
	{
		[Description("Пользователи")] UserAccounts = 1,
		[Description("Плееры")] Players,
		[Description("Плейлисты")] Bundles,
	}
}
