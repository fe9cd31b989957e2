/*
 * Builds the tree of points and players shown in a Gtk tree. Setting Parent keeps each node's
 * child list in step. Status combines how recently a player was seen with its playlist and license
 * expiry dates. For group nodes it rolls up the children's flags, and each node caches its result
 * for a minute. Reel copying walks down from a node to every player below it, runs each database
 * copy on a background delegate and pumps Gtk events behind a modal wait window. Player data comes
 * from a PlayerInfo or from AppCMS.Db.Players through LoadAllData.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using DbLayer.DTO.Players;
using NLog;
using Gtk;
using Hyena;

namespace TorroRen.CMS
{
    public class PointTreeNode
    {
        #region Key fields
        
        readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private PointTreeNode _parent;
        #endregion

        public PointTreeNode Parent
        {
            get { return _parent; }
            // Moving a node takes it out of the old parent's child list and adds it to the new
            // one. The early return and List.Remove both use the overridden Equals, so sameness
            // here goes by player or point id, not by reference.
            set
            {
                if (object.Equals(value,_parent)) return;

                if (_parent != null)
                    _parent._children.Remove(this);

                _parent = value;

                if (_parent != null)
                    _parent._children.Add(this);
            }
        }

        public System.Guid PointId { get; set; }

        private string _name;
        public string Name 
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Path in tree
        /// </summary>
        private TreeIter _treePos = TreeIter.Zero;
        /// <summary>
        /// Where this node sits in the Gtk tree store. TreeIter.Zero until the view assigns a row.
        /// </summary>
        public TreeIter TreePos
        {
            get { return _treePos; }
            set { _treePos = value; }
        }

        private Guid _playerId = Guid.Empty;
        public Guid PlayerId
        {
            get { return _playerId; }
            set { _playerId = value; }
        }

        private DateTime _lastSeen;
        public DateTime LastSeen
        {
            get { return _lastSeen; }
        }

        private DateTime _registered;
        public DateTime Registered
        {
            get { return _registered; }
        }

        public Guid FaceId { get; set; }

        private string _hardwareId = string.Empty;
        public string HardwareId
        {
            get { return _hardwareId; }
            set { _hardwareId = value; }
        }

        private string _apiVersion = string.Empty;
        public string ApiVersion
        {
            get { return _apiVersion; }
            set { _apiVersion = value; }
        }

        private string _mac = string.Empty;
        public string Mac
        {
            get { return _mac; }
            set { _mac = value; }
        }

        public string IPAddress { get; set; }

        /// <summary>
        /// Both dates stay at the default DateTime (year 1) until a PlayerInfo is applied, and such
        /// a date counts as already expired.
        /// </summary>
        private DateTime ExpirePlaylist { get; set; }
        private DateTime ExpireLicense { get; set; }

        private const int AlarmDays = 7;

        private string _licenseKey = string.Empty;
        public string LicenseKey
        {
            get { return _licenseKey; }
            set
            {
                _licenseKey = value;
            }
        }

        private bool PlaylistExpiringAlarm
        {
            get
            {
                // The date parts are compared. With today the 10th, an expiry on the 15th is
                // before the 17th and raises the alarm, while one on the 17th does not.
                var alarm = DateTime.Now.AddDays(AlarmDays);

                return ExpirePlaylist.Date < alarm.Date;
            }
        }

        private bool PlaylistExpiredAlarm
        {
            get
            {
                // An expiry on today's date already counts as expired.
                return ExpirePlaylist.Date <= DateTime.Now.Date;
            }
        }

        private bool LicenseExpiringAlarm
        {
            get
            {
                var alarm = DateTime.Now.AddDays(AlarmDays);
                return ExpireLicense.Date < alarm.Date;
            }
        }

        private bool LicenseExpiredAlarm
        {
            get
            {
                return ExpireLicense.Date <= DateTime.Now.Date;
            }
        }

        public int State
        {
            get; private set;
        }

        public decimal PayoutRightsSum { get; private set; }

        public decimal PayoutPlayerSum { get; private set; }

        DateTime _lastStatusUpdate;
        /// <summary>
        /// Starts as Warning. Because _lastStatusUpdate starts at year 1, the first read always
        /// computes.
        /// </summary>
        NodeStatus.Status _status = NodeStatus.Status.Warning;
        public NodeStatus.Status Status
        {
            get
            {
                // Each node caches its result for one minute. A parent read within that minute can
                // show children's changes up to a minute late.
                if ((DateTime.Now - _lastStatusUpdate) < TimeSpan.FromMinutes(1))
                    return _status;

                _status = NodeStatus.Status.Ok;
                _lastStatusUpdate = DateTime.Now;

                // A node with a player is judged by its own data only, and its children are
                // ignored.
                if (PlayerId != Guid.Empty)
                {
                    if (DateTime.Now.Subtract(LastSeen) > TimeSpan.FromMinutes(20))
                    {
                        _status = NodeStatus.Status.Warning;
                    }

                    // Error replaces Warning: 30 minutes unseen gives Warning, and 25 hours unseen
                    // gives Error.
                    if (DateTime.Now.Subtract(LastSeen) >= TimeSpan.FromDays(1))
                    {
                        _status = NodeStatus.Status.Error;
                    }

                    // Expired and expiring are exclusive, so a node is flagged with at most one of
                    // each pair.
                    if (PlaylistExpiredAlarm)
                    {
                        _status |= NodeStatus.Status.PlaylistExpired;
                    }
                    else if (PlaylistExpiringAlarm)
                    {
                        _status |= NodeStatus.Status.PlaylistExpiring;
                    }

                    if (LicenseExpiredAlarm)
                    {
                        _status |= NodeStatus.Status.LicenseExpired;
                    }
                    else if (LicenseExpiringAlarm)
                    {
                        _status |= NodeStatus.Status.LicenseExpiring;
                    }

                    return _status;
                }

                // A group with no children reports Warning.
                if (_children.Count == 0) 
                {
                    _status = NodeStatus.Status.Warning;
                }
                else
                {
                    // Each child's Status is read recursively, which refreshes any child cache
                    // older than a minute.
                    if (_children.TrueForAll(ch => ch.Status.HasFlag(NodeStatus.Status.Ok)))
                    {
                        _status = NodeStatus.Status.Ok;
                    }
                    else
                    {
                        _status = _children.Any(ch => ch.Status.HasFlag(NodeStatus.Status.Error))
                            ? NodeStatus.Status.Error
                            : NodeStatus.Status.Warning;
                    }

                    // Expiry flags are gathered from all children. One child with an expired
                    // playlist marks the whole group expired, even when the rest are fine.
                    if (_children.Any(ch => ch.Status.HasFlag(NodeStatus.Status.PlaylistExpired)))
                    {
                        _status |= NodeStatus.Status.PlaylistExpired;
                    }
                    else if (_children.Any(ch => ch.Status.HasFlag(NodeStatus.Status.PlaylistExpiring)))
                    {
                        _status |= NodeStatus.Status.PlaylistExpiring;
                    }

                    if (_children.Any(ch => ch.Status.HasFlag(NodeStatus.Status.LicenseExpired)))
                    {
                        _status |= NodeStatus.Status.LicenseExpired;
                    }
                    else if (_children.Any(ch => ch.Status.HasFlag(NodeStatus.Status.LicenseExpiring)))
                    {
                        _status |= NodeStatus.Status.LicenseExpiring;
                    }
                }

                return _status;
            }
        }

        public bool ExpireAlarm
        {
            get
            {
                // True when any of the four expiry flags is set. Each Status read here goes
                // through the one-minute cache.
                return Status.HasFlag(NodeStatus.Status.PlaylistExpired) || Status.HasFlag(NodeStatus.Status.PlaylistExpiring) ||
                    Status.HasFlag(NodeStatus.Status.LicenseExpired) || Status.HasFlag(NodeStatus.Status.LicenseExpiring);
            }
        }

        public List<PointTreeNode> GetChildren ()
        {
            // Returns the live list. Adding or removing here directly leaves the child's Parent
            // field unchanged.
            return this._children;
        }

        private readonly List<PointTreeNode> _children = new List<PointTreeNode>();
        
        public PointTreeNode( System.Guid point, PointTreeNode parent, string name)
        {
            // Parent is set first, so the node joins the parent's list before PointId and the name
            // are filled in.
            Parent = parent;
            PointId = point;
            this._name = name;
        }

        public PointTreeNode(PlayerInfo info)
        {
            // Only a subset of fields is copied. Registered, hardware id, API version, IP address
            // and FaceId keep their defaults until LoadAllData runs.
            _playerId = info.PlayerID;
            _lastSeen = info.LastSeen;
            _name = info.Name;
            ExpirePlaylist = DateTimeUtil.ToDateTime(info.End);
            ExpireLicense = DateTimeUtil.ToDateTime(info.ExpireDate);
            State = info.State;
            _mac = info.MAC;
            _licenseKey = info.LicenseKey;
            PayoutRightsSum = info.PayoutRightsSum;
            PayoutPlayerSum = info.PayoutPlayerSum;
        }

        public void LoadReelsFrom(PointTreeNode source)
        {
            if (ReferenceEquals(this, source)) return;

            // Children go first, so calling this on a group copies reels into every player node
            // below it.
            _children.ForEach(n => n.LoadReelsFrom(source));

            if (_playerId == Guid.Empty) return;

               try
                {
                    // Each player in a group gets its own modal wait window in turn.
                    var wait = new WaitWindow(false) {Message = "Добавление роликов...", Modal = true};
                    wait.ShowAll();
                    
                    // The delegate returns the exception instead of throwing it, so the failure is
                    // carried back through EndInvoke to this thread.
                    var bg = new BgDelegate( () => 
                                           {
                                               try
                                               {
                                                   AppCMS.Db.Reels.CopyFromPlayer(
                                                        PlayerId, source.PlayerId, true);
                                              
                                                   return null;
                                               }
                                               catch (Exception ex)
                                               {
                                                   return ex;
                                               }
                                           });

                    
                    // Ожидаем выполнения результата
                    var ar = bg.BeginInvoke(null, null);

                    // Pending Gtk events are run while waiting so the window stays drawn. The loop
                    // keeps spinning until the background copy finishes.
                    while (!ar.IsCompleted)
                    {
                        while (Application.EventsPending())
                            Application.RunIteration();
                    }

                    var result = bg.EndInvoke(ar);

                    // Освобождаем окно ожидания
                    wait.Destroy();

                    // A database failure is rethrown here and reported through ReportError. Any
                    // other failure goes through ReportCommonError.
                    if (result != null)
                        throw result;
                }
                catch (DbException ex)
                {
                    AppCMS.ReportError(ex, false);
                }
                catch (Exception ex)
                {
                    AppCMS.ReportCommonError(ex, null, true, true); 
                }
        }

        public void LoadReelsFromByBundle(PointTreeNode source, IList<Guid> bundles)
        {
            if (ReferenceEquals(this, source)) return;

            // Same walk as LoadReelsFrom, but only reels of the given playlists are copied into
            // each player.
            _children.ForEach(n => n.LoadReelsFromByBundle(source, bundles));

            if (_playerId == Guid.Empty) return;

            try
            {
                var wait = new WaitWindow(false) { Message = "Добавление роликов...", Modal = true };
                wait.ShowAll();

                var bg = new BgDelegate(() =>
                {
                    try
                    {
                        AppCMS.Db.Reels.CopyFromPlayerByBundle(
                            PlayerId, source.PlayerId, bundles, true);

                        return null;
                    }
                    catch (Exception ex)
                    {
                        return ex;
                    }
                });


                // Ожидаем выполнения результата
                var ar = bg.BeginInvoke(null, null);

                while (!ar.IsCompleted)
                {
                    while (Application.EventsPending())
                        Application.RunIteration();
                }

                var result = bg.EndInvoke(ar);

                // Освобождаем окно ожидания
                wait.Destroy();

                if (result != null)
                    throw result;
            }
            catch (DbException ex)
            {
                AppCMS.ReportError(ex, false);
            }
            catch (Exception ex)
            {
                AppCMS.ReportCommonError(ex, null, true, true);
            }
        }

        delegate Exception BgDelegate();
        
        public void LoadAllData()
        {
            // Passing null makes SetPlayerInfo query the attributes by the current PlayerId.
            SetPlayerInfo(null);
        }

        void SetPlayerInfo( PlayerInfo info )
        {
            try
            {
                // With a PlayerInfo given, the node takes over its PlayerID. Otherwise it loads
                // attributes for the id it already has.
                if (info == null)
                { 
                    info = AppCMS.Db.Players.GetPlayerAttributes(_playerId);
                }
                else 
                { 
                    _playerId = info.PlayerID; 
                }

                // When the hardware id equals the text of an empty Guid, the player is looked up
                // again by its license key, and its id and attributes are replaced. Guid.Parse
                // throws FormatException on a key that is not a Guid, and that is not caught here.
                if (info.HardwareID == Guid.Empty.ToString())
                {
                    var logtext = string.Format("Найден новый плеер \nID={0}\nLicenseKey={1}",
                                   info.PlayerID, info.LicenseKey);

                    _logger.Info(logtext);

                    _playerId = AppCMS.Db.Players.GetPlayerByLicense(Guid.Parse(info.LicenseKey));
                    info = AppCMS.Db.Players.GetPlayerAttributes(_playerId);


                    logtext = string.Format("Обновлён идентификатор плеера по ключу лицензии \nID={0}\nLicenseKey={1}",
                                   info.PlayerID, info.LicenseKey);

                    _logger.Info(logtext);
                }

                // All fields are assigned only after every query has succeeded, so a DbException
                // leaves them as they were, apart from _playerId, which may already have changed.
                _registered = info.Registered;
                _lastSeen = info.LastSeen;
                _hardwareId = info.HardwareID;
                _apiVersion = info.APIVersion;
                _mac = info.MAC;
                _name = info.Name;
                FaceId = info.FaceID;
                ExpirePlaylist = DateTimeUtil.ToDateTime( info.End );
                ExpireLicense = DateTimeUtil.ToDateTime( info.ExpireDate );
                _licenseKey = info.LicenseKey;
                State = info.State;
                PayoutPlayerSum = info.PayoutPlayerSum;
                PayoutRightsSum = info.PayoutRightsSum;
                IPAddress = info.IPAddress;
            }
            catch (DbException ex)
            {
                AppCMS.ReportError(ex, false);
            }
        }
        
        public bool Equals(PointTreeNode node)
        {
            // if parameter is null, return false.
            if (object.ReferenceEquals(node, null))
                return false;

            // Optimization for a common success case.
            if (object.ReferenceEquals(this, node))
                return true;

            // Если у узлов указаны плеера, то сравниваем идентефикатор
            if (PlayerId != Guid.Empty && PlayerId == node.PlayerId)
                return true;

            // Если у обоих нет привязки к плееру, то сравниваем планы
            if (PlayerId == Guid.Empty && node.PlayerId == Guid.Empty && PointId == node.PointId)
                return true;
            
            // A player node and a node without a player are never equal unless they are the same
            // object.
            return false;
        }

        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            var tmp = obj as PointTreeNode;
            // A non-PointTreeNode argument becomes null and so compares unequal.
            return Equals(tmp);
        }

        public IEnumerable<PointTreeNode> GetAllChildPlayers()
        {
            foreach (var point in GetChildren())
            {
                // The search descends only through nodes without a player. Children of a player
                // node are not searched.
                if (point.PlayerId != Guid.Empty)
                    yield return point;
                else
                    foreach (var player in point.GetAllChildPlayers())
                        yield return player;                
            }

            yield break;
        }

        public IEnumerable<PointTreeNode> GetAllDescendants()
        {
            foreach (var child in GetChildren())
            {
                // Pre-order: each child comes before its own descendants, at any depth.
                yield return child;

                foreach (var ch in child.GetAllDescendants())
                {
                    yield return ch;
                }
            }

            yield break;
        }
    }
}
