/*
 * Queries a play-log service over HTTP: Read posts the search filters as JSON to /read under the
 * constructor's base URL and returns one page of play entries parsed from the reply.
 */
using System;
using System.Collections.Generic;

using RestSharp;
using RestSharp.Serialization;
using Newtonsoft.Json;

namespace TorroRen.CMS.PlayLogsClient
{
	public class SearchParams
	{
		public DateTime DateFrom { get; set; }
		public DateTime DateTo { get; set; }
		public ICollection<Guid> PlayerIds { get; set; }
		public ICollection<Guid> PlaylistIds { get; set; }
		public ICollection<Guid> TrackIds { get; set; }
		public int? PageNum { get; set; }
		public int? ItemsPerPage { get; set; }
	}

	public class PagedList<T>
	{
		public ICollection<T> Items { get; set; }
		public int PageNum { get; set; }
		public int ItemsPerPage { get; set; }
		public int TotalItems { get; set; }
	}

	public class PlayLogEntry
	{
		public DateTime PlayedAt { get; set; }
		public Guid PlayerId { get; set; }
		public Guid PlaylistId { get; set; }
		public Guid TrackId { get; set; }
	}

	public class CPlayLogsClient
	{
	private string _url;
	
	public CPlayLogsClient(string url)
		{
			_url = url;
		}
		
		public PagedList<PlayLogEntry> Read(SearchParams searchParams)
		{
			// A new RestClient is built on each call from the stored base URL, so reads share no
			// client state.
			var restClient = new RestClient(_url);
			restClient.AddHandler("application/json", NewtonsoftJsonSerializer.Default);
			var request = new RestRequest("/read", Method.POST);

			request.AddHeader("Content-Type","application/json");

			request.AddJsonBody(searchParams);

			var response = restClient.Execute<PagedList<PlayLogEntry>>(request);

			// Only the deserialized body is returned; the status code and any error on the
			// response are dropped here.
			return response.Data;
		}

	}

}
