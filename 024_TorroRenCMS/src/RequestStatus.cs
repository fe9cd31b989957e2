namespace TorroRen.CMS
{
	/// <summary>
	/// State of a client's reel request as stored in the database (DbRequests.UpdateReqStatus writes 1 for handled).
	/// </summary>
	public enum RequestStatus
	{
		NOT_HANDLED = 0,
		HANDLED = 1
	}
}
