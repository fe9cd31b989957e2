using System;
using System.Collections.Generic;
using System.Data;
using DbLayer.DTO.Requests;
using DbLayer.Interface;

namespace CMSMySQLLayer
{
  public class DbRequests : DbBase, IDbRequests
  {
    #region Sql
    //all requests
    const string sqlSelectAllReqs =
     @"SELECT requests.RequestID, requests.RequestTime, requests.URI, requests.Remarks, requests.Name, requests.ClientID, requests.BaseRequestID, requests.Status FROM requests";
    //my requests
    const string sqlSelectReqs =
     @"SELECT requests.RequestID, requests.RequestTime, requests.URI, requests.Remarks, requests.Name, requests.ClientID, requests.BaseRequestID, requests.Status FROM requests LEFT JOIN requestsplayers ON requestsplayers.RequestID = requests.RequestID WHERE requestsplayers.playerid = @pid";

    const string sqlSelectAllReqPlayers =
     @"SELECT RequestID, PlayerID FROM requestsplayers";
    const string sqlSelectReqPlayers =
     @"SELECT PlayerID FROM requestsplayers WHERE RequestID = @rid";

    const string sqlSelectAllReqReels =
   @"SELECT requestsreels.RequestReelID, requestsreels.RequestID, requestsreels.Start, requestsreels.End, requestsreels.StartTimeS, requestsreels.EndTimeS, requestsreels.WeekDays, requestsreels.Min5Mask FROM requestsreels"; 
    const string sqlSelectReqReels =
   @"SELECT requestsreels.RequestReelID, requestsreels.RequestID, requestsreels.Start, requestsreels.End, requestsreels.StartTimeS, requestsreels.EndTimeS, requestsreels.WeekDays, requestsreels.Min5Mask FROM requestsreels WHERE requestsreels.RequestID = @rid";


    const string SqlUpdateStatus = @"UPDATE requests SET Status = @status WHERE RequestID = @reqId";

    const string sqlSelectAutoreqs = 
      @"SELECT requests.RequestID, requests.RequestTime, requests.URI, requests.Remarks, requests.Name, requests.ClientID, requests.BaseRequestID, requests.Status, requestsplayers.PlayerID FROM requests JOIN requestsplayers ON requestsplayers.RequestID = requests.RequestID LEFT JOIN Clients ON Clients.ClientID = requests.ClientID WHERE requests.Status = 0 AND Clients.ReelAutoconfirm = 1";
    #endregion
    
#region Constructor

public DbRequests(Database db)
            : base(db)
        {
        }

#endregion

        public IEnumerable<RequestData> GetRequests()
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectAllReqs;
                    using (var row = TryExecuteReader(dbcmd))
                        while (row.Read())
                        {
                            RequestData playerData = new RequestData
                                  {
                                    RequestID = Database.GetGuid(row, true, "RequestID"),
                                    RequestTime = Database.GetString(row, true, "RequestTime"), 
                                    URI = Database.GetString(row, true, "URI"),
                                    Remarks = Database.GetString(row, true, "Remarks"), 
                                    Name = Database.GetString(row, true, "Name"), 
                                    ClientID = Database.GetGuid(row, true, "ClientID"),
                                    BaseRequestID = Database.GetGuid(row, true, "BaseRequestID"),
                                    Status = Database.GetInt(row, true, "Status")
                                  };
                            yield return playerData;
                        }
                }
            }
        }

        public IEnumerable<RequestData> GetRequests(Guid playerID)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectReqs;
                    Database.AddParam(dbcmd, "@pid", playerID.ToString());
                    using (var row = TryExecuteReader(dbcmd))
                        while (row.Read())
                        {
                            RequestData playerData = new RequestData
                            {
                                RequestID = Database.GetGuid(row, true, "RequestID"),
                                RequestTime = Database.GetString(row, true, "RequestTime"),
                                URI = Database.GetString(row, true, "URI"),
                                Remarks = Database.GetString(row, true, "Remarks"),
                                Name = Database.GetString(row, true, "Name"),
                                ClientID = Database.GetGuid(row, true, "ClientID"),
                                BaseRequestID = Database.GetGuid(row, true, "BaseRequestID"),
                                Status = Database.GetInt(row, true, "Status")
                            };
                            yield return playerData;
                        }
                }
            }
       }
       
        public IEnumerable<RequestDataPlayers> GetAutoRequests()
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectAutoreqs;
                    using (var row = TryExecuteReader(dbcmd))
                        while (row.Read())
                        {
                            RequestDataPlayers playerData = new RequestDataPlayers
                                  {
                                    RequestID = Database.GetGuid(row, true, "RequestID"),
                                    RequestTime = Database.GetString(row, true, "RequestTime"), 
                                    URI = Database.GetString(row, true, "URI"),
                                    Remarks = Database.GetString(row, true, "Remarks"), 
                                    Name = Database.GetString(row, true, "Name"), 
                                    ClientID = Database.GetGuid(row, true, "ClientID"),
                                    BaseRequestID = Database.GetGuid(row, true, "BaseRequestID"),
                                    Status = Database.GetInt(row, true, "Status"),
                                    PlayerID = Database.GetGuid(row, true, "PlayerID")
                                  };
                            yield return playerData;
                        }
                }
            }
        }

        public IEnumerable<RequestPlayers> GetPlayers()
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectAllReqPlayers;
                    using (var row = TryExecuteReader(dbcmd))
                        while (row.Read())
                        {
                            RequestPlayers playerData = new RequestPlayers
                              {
                                PlayerID = Database.GetGuid(row, true, "PlayerID"),
                                RequestID = Database.GetGuid(row, true, "RequestID")
                              };
                            yield return playerData;
                        }
                }
            }
        }
        
        public IEnumerable<Guid> GetPlayers(Guid requestID)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectReqPlayers;
                    Database.AddParam(dbcmd, "@rid", requestID.ToString());
                    using (var row = TryExecuteReader(dbcmd))
                        while (row.Read())
                        {
                            yield return Database.GetGuid(row, true, "PlayerID");
                        }
                }
            }
        }
        
        public IEnumerable<RequestSchedule> GetSchedule()
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectAllReqReels;
                    using (var row = TryExecuteReader(dbcmd))
                        while (row.Read())
                        {
                            RequestSchedule playerData = new RequestSchedule
                                  {
                                      RequestReelID = Database.GetGuid(row, true, "RequestReelID"),
	                                  RequestID = Database.GetGuid(row, true, "RequestID"),
	                                  Start = Database.GetLong(row, true, "Start"),
	                                  End = Database.GetLong(row, true, "End"),
	                                  StartTimeS = Database.GetInt(row, true, "StartTimeS"),
                                      EndTimeS = Database.GetInt(row, true, "EndTimeS"),
	                                  WeekDays = Database.GetInt(row, true, "WeekDays"),
	                                  Min5Mask = Database.GetInt(row, true, "Min5Mask")                                      
                                  };
                            yield return playerData;
                        }
                }
            }
        }

        public IEnumerable<RequestSchedule> GetSchedule(Guid requestID)
        {
            lock (db.lockdb)
            {
                using (var dbcmd = dbconn.CreateCommand())
                {
                    dbcmd.CommandText = sqlSelectReqReels;
                    Database.AddParam(dbcmd, "@rid", requestID.ToString());
                    using (var row = TryExecuteReader(dbcmd))
                        while (row.Read())
                        {
                            RequestSchedule playerData = new RequestSchedule
                                  {
                                      RequestReelID = Database.GetGuid(row, true, "RequestReelID"),
                                      RequestID = Database.GetGuid(row, true, "RequestID"),
                                      Start = Database.GetLong(row, true, "Start"),
                                      End = Database.GetLong(row, true, "End"),
                                      StartTimeS = Database.GetInt(row, true, "StartTimeS"),
                                      EndTimeS = Database.GetInt(row, true, "EndTimeS"),
                                      WeekDays = Database.GetInt(row, true, "WeekDays"),
                                      Min5Mask = Database.GetInt(row, true, "Min5Mask")
                                  };
                            yield return playerData;
                        }
                }
            }
         }

        public void UpdateReqStatus(RequestData data, bool status)
        {
            data.Status = status ? 1 : 0;
            UpdateReqStatus(data);
        }

        public void UpdateReqStatus(RequestData data)
        {
            lock (db.lockdb)
            {

                using (var command = dbconn.CreateCommand())
                {
                    command.CommandText = SqlUpdateStatus;
                    Database.AddParam(command, "@status", data.Status.ToString());
                    Database.AddParam(command, "@reqId", data.RequestID.ToString());

                    TryExecuteNonQuery(command);
                }
            }
        }
    }
}
