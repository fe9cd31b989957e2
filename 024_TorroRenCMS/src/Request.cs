/*
 * Holds one request's identifier, time, URI, remarks, name, status, client node, players and
 * schedule as public fields.
 */
using System;
using System.Collections.Generic;
using DbLayer.DTO.Requests;

namespace TorroRen.CMS
{
	public class Request
	{
		public Guid RequestID;
		public string RequestTime;
		public string URI;
		public string Remarks;
		public string Name;
		public int Status;
		public ClientTreeNode Client;
		public List<Guid> Players;
		public IEnumerable<RequestSchedule> Schedule;
	}
}
