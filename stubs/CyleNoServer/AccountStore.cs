// Part of the stand-in for the CyleNo cloud server: the one account's store (tree, revisions, trash,
// change feed, uploads, share links, profile and groups) kept in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using CyleNo.Connector.Model;
using CyleNo.Connector.Request;
using CyleNo.Connector.Response;
using CyleNo.Connector.Translator;
using CyleNo.Exceptions.Data;
using CyleNo.Exceptions.Ops;
using CyleNo.Runtime.Interfaces.Responses;

namespace CyleNoServer
{
    /// <summary>
    /// A group the account belongs to, as the server lists it.
    /// </summary>
    public class Group
    {
        public int Id { get; set; }
        public int AdminId { get; set; }
        public string Name { get; set; }
        public int MemberCount { get; set; }
        public bool IsAdmin { get; set; }
        public string Desc { get; set; }
    }

    /// <summary>
    /// The one account's data: a tree under the root "cyleno" whose items keep their Id and Hash
    /// for life, a revision counter raised by every change, the trash, share links and uploads.
    /// The tree is kept in {data}/{account}.json, contents in {data}/blobs/{contentId}. A refused
    /// operation throws the CyleNo.Exceptions that ErrorResponseFactory translates.
    /// </summary>
    public class AccountStore
    {
        private const string RootName = "cyleno";
        private const string InvalidNameChars = "\\/:*?\"<>|";

        private readonly object _sync = new object();
        private readonly string _stateFile;
        private readonly string _blobFolder;
        private readonly string _password;
        private readonly State _state;
        private readonly Dictionary<string, Node> _byHash;
        private readonly Dictionary<long, Node> _byId;
        private string _plan = "Free";
        private List<Group> _groups = new List<Group>();

        /// <summary>
        /// Raised after every change of the account (tree, share links, plan, groups). The
        /// realtime hub (issue 10) notifies the account's subscribers from here.
        /// </summary>
        public event Action<AccountStore> Changed;

        public AccountStore(string dataFolder, string email, string password)
        {
            Email = email;
            _password = password;
            UserId = 1;
            CapacityInGig = 2;
            using (var md5 = MD5.Create())
            {
                UserGuid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(email.ToLowerInvariant()))).ToString();
            }

            _blobFolder = Path.Combine(dataFolder, "blobs");
            Directory.CreateDirectory(_blobFolder);
            _stateFile = Path.Combine(dataFolder, HttpUtility.UrlEncode(email.ToLowerInvariant()) + ".json");
            _state = File.Exists(_stateFile)
                ? JsonConvert.DeserializeObject<State>(File.ReadAllText(_stateFile))
                : new State { NextId = 2, Nodes = { new Node { Id = 1, Hash = NewHash(), Name = RootName, IsFolder = true, Modified = DateTime.UtcNow } } };
            _byHash = _state.Nodes.ToDictionary(x => x.Hash);
            _byId = _state.Nodes.ToDictionary(x => x.Id);
        }

        public string Email { get; private set; }
        public long UserId { get; set; }
        public string UserGuid { get; set; }
        public int CapacityInGig { get; set; }

        public string Plan
        {
            get { return _plan; }
            set
            {
                _plan = value;
                OnChanged();
            }
        }

        public IEnumerable<Group> Groups
        {
            get { lock (_sync) return _groups.ToList(); }
        }

        public long Revision
        {
            get { lock (_sync) return _state.Revision; }
        }

        /// <summary>
        /// Replaces the account's groups and raises the group revision.
        /// </summary>
        public void SetGroups(IEnumerable<Group> groups)
        {
            lock (_sync)
            {
                _groups = groups.ToList();
                _state.GroupRevision++;
                Save();
            }
            OnChanged();
        }

        #region Sign-in
        /// <summary>
        /// A new token for the account's e-mail and password, null for anything else.
        /// </summary>
        public string SignIn(string email, string password)
        {
            if (!string.Equals(email, Email, StringComparison.OrdinalIgnoreCase) || password != _password)
                return null;

            lock (_sync)
            {
                var token = Guid.NewGuid().ToString("N");
                _state.Tokens.Add(token);
                Save();
                return token;
            }
        }

        public bool IsValidToken(string token)
        {
            lock (_sync) return _state.Tokens.Contains(token);
        }
        #endregion

        #region Reading
        public ObjectModel Root()
        {
            lock (_sync) return Model(_byId[1]);
        }

        /// <summary>
        /// Trashed items answer too.
        /// </summary>
        public ObjectModel Info(string hash)
        {
            lock (_sync) return Model(Find(hash));
        }

        /// <summary>
        /// Live children of a folder: orderBy 1 sorts by name, anything else by creation; keyword
        /// keeps names containing it, filter keeps one mime; offset and length cut the page
        /// (length 0 for all).
        /// </summary>
        public ListResponse List(ListArgs args)
        {
            lock (_sync)
            {
                var folder = Live(args.target);
                if (!folder.IsFolder)
                    throw new WrongInputArgument();

                var children = Children(folder).Select(Model)
                    .Where(x => string.IsNullOrEmpty(args.keyword) || x.Name.IndexOf(args.keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                    .Where(x => string.IsNullOrEmpty(args.filter) || string.Equals(x.Mime, args.filter, StringComparison.OrdinalIgnoreCase));
                children = args.orderBy == 1 ? children.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase) : children.OrderBy(x => x.Id);
                var all = (args.desc == 1 ? children.Reverse() : children).ToList();
                var page = all.Skip(args.offset).Take(args.length > 0 ? args.length : all.Count).ToList();

                return new ListResponse
                {
                    Cwd = (DirectoryModel)Model(folder), SubItems = page, Offset = args.offset, Total = all.Count,
                    Last = args.offset + page.Count >= all.Count, RevisionStateDesc = StateOf()
                };
            }
        }

        /// <summary>
        /// Everything changed after args.startRevision: live items at their place in Added; trashed
        /// items and the old places of renamed items in Deleted; the share links changed after
        /// args.startSharelinkRevision. The same question gets the same answer until the next
        /// change.
        /// </summary>
        public ChangeItemsResponse Changes(GetChangeArgs args)
        {
            lock (_sync)
            {
                if (Find(args.target).Id != 1)
                    throw new WrongInputArgument();

                var changes = new ChangeItemsResponse();
                foreach (var node in _state.Nodes.Where(x => x.Id != 1))
                {
                    foreach (var place in node.OldPlaces.Where(x => x.Revision > args.startRevision))
                    {
                        var old = Model(node);
                        old.Name = place.Name;
                        old.Path = place.Path;
                        old.Revision = place.Revision;
                        old.IsDeleted = true;
                        changes.Deleted.Add(old);
                    }
                    if (node.Revision > args.startRevision)
                        (node.Trashed ? changes.Deleted : changes.Added).Add(Model(node));
                    if (node.Link != null && node.Link.Revision > args.startSharelinkRevision)
                        changes.SharelinkChangeSet.Add(new SharelinkProperty
                        {
                            NodeId = node.Id, Hash = node.Hash, Revision = node.Link.Revision, IsShared = node.Link.Active,
                            Permission = node.Link.Permission
                        });
                }
                changes.RevisionStateDesc = StateOf();
                return changes;
            }
        }

        /// <summary>
        /// The file holding content contentId of the file hash; null for empty content ("0").
        /// </summary>
        public string ContentFile(string hash, string contentId)
        {
            lock (_sync)
            {
                var node = Live(hash);
                if (node.IsFolder)
                    throw new WrongInputArgument();
                if (contentId == node.ContentId)
                    return contentId == "0" ? null : BlobPath(contentId);
                // An earlier content of some file is outdated; an id never stored is unknown.
                if (!string.IsNullOrEmpty(contentId) && contentId.All(char.IsLetterOrDigit) && File.Exists(BlobPath(contentId)))
                    throw new FileContentNotAvailable(node.Id);
                throw new DataException();
            }
        }

        public IDictionary<string, string> Profile()
        {
            lock (_sync)
            {
                var live = _state.Nodes.Where(x => x.Id != 1 && !x.Trashed).ToList();
                return new Dictionary<string, string>
                {
                    { "email", Email }, { "userID", UserId.ToString() }, { "capacityInGig", CapacityInGig.ToString() },
                    { "usedInBytes", live.Sum(x => x.Size).ToString() },
                    { "countOfFolders", live.Count(x => x.IsFolder).ToString() },
                    { "countOfFiles", live.Count(x => !x.IsFolder).ToString() }
                };
            }
        }

        public IDictionary<string, string> ExtendedProfile()
        {
            return new Dictionary<string, string> { { "userGUID", UserGuid }, { "avatarContent", string.Empty }, { "plan", Plan } };
        }

        /// <summary>
        /// Revisions, counts and usage of the live items under the root.
        /// </summary>
        public RevisionStateImpl StateOf()
        {
            lock (_sync)
            {
                var items = _state.Nodes.Where(x => x.Id != 1).ToList();
                var links = items.Where(x => x.Link != null).Select(x => x.Link.Revision);
                return new RevisionStateImpl
                {
                    RevisionID = _state.Revision, GlobalGroupRevisionID = _state.GroupRevision,
                    SharelinkRevisionID = links.Any() ? links.Max() : 0,
                    FileCount = items.Count(x => !x.Trashed && !x.IsFolder), FolderCount = items.Count(x => !x.Trashed && x.IsFolder),
                    SnapshotUsage = items.Where(x => !x.Trashed).Sum(x => x.Size), TrashUsage = items.Where(x => x.Trashed).Sum(x => x.Size)
                };
            }
        }
        #endregion

        #region Changes
        /// <summary>
        /// A new empty file or folder; with transferId, a file with that upload's content.
        /// </summary>
        public ObjectModel Make(string parentHash, string name, bool isFolder, string transferId = null)
        {
            ObjectModel made;
            lock (_sync)
            {
                var parent = Live(parentHash);
                if (!parent.IsFolder)
                    throw new WrongInputArgument();
                CheckFreeName(parent, name, null);

                var node = new Node { Id = _state.NextId++, PId = parent.Id, Hash = NewHash(), Name = name, IsFolder = isFolder };
                if (!isFolder)
                    SetContent(node, transferId == null ? 0 : -1, transferId ?? "0", parentHash);
                _state.Nodes.Add(node);
                _byHash.Add(node.Hash, node);
                _byId.Add(node.Id, node);
                Touch(node);
                made = Model(node);
            }
            OnChanged();
            return made;
        }

        public ObjectModel Rename(string hash, string newName)
        {
            ObjectModel renamed;
            lock (_sync)
            {
                var node = Live(hash);
                if (node.Id == 1)
                    throw new WrongInputArgument();
                if (node.Name == newName)
                    return Model(node);
                CheckFreeName(_byId[node.PId], newName, node);

                node.OldPlaces.Add(new Place { Revision = _state.Revision + 1, Name = node.Name, Path = PathOf(node) });
                node.Name = newName;
                Touch(node);
                renamed = Model(node);
            }
            OnChanged();
            return renamed;
        }

        /// <summary>
        /// Moves the item, and a folder's whole subtree, to the trash in one revision.
        /// </summary>
        public ObjectModel Remove(string hash)
        {
            ObjectModel removed;
            lock (_sync)
            {
                var node = Live(hash);
                if (node.Id == 1)
                    throw new WrongInputArgument();

                var revision = ++_state.Revision;
                var subtree = new Stack<Node>(new[] { node });
                while (subtree.Count > 0)
                {
                    var item = subtree.Pop();
                    foreach (var child in Children(item))
                        subtree.Push(child);
                    item.Trashed = true;
                    item.Revision = revision;
                }
                Save();
                removed = Model(node);
            }
            OnChanged();
            return removed;
        }

        /// <summary>
        /// Gives the file the content of a finished upload to it; transferId "0" is empty content.
        /// The content id is the upload's id.
        /// </summary>
        public FileModel Edit(string hash, long size, string transferId)
        {
            FileModel edited;
            lock (_sync)
            {
                var node = Live(hash);
                if (node.IsFolder)
                    throw new WrongInputArgument();
                SetContent(node, size, transferId, hash);
                Touch(node);
                edited = (FileModel)Model(node);
            }
            OnChanged();
            return edited;
        }

        /// <summary>
        /// Creates (action Create), changes (Update) or cancels (Cancel) each target's link.
        /// permission -1 and accessCode null keep the link's values; an empty accessCode removes
        /// the password. A target that cannot take the action is reported as a failure.
        /// </summary>
        public ShareLinkResponse ShareLink(ShareLinkArgs args)
        {
            var response = new ShareLinkResponse();
            lock (_sync)
            {
                foreach (var hash in args.targets ?? new string[0])
                {
                    try
                    {
                        var node = Live(hash);
                        var active = node.Link != null && node.Link.Active;
                        if (node.Id == 1 || args.permission > byte.MaxValue ||
                            args.permission < (args.actionEnum == ShareLinkArgs.ActionEnum.Create ? 0 : -1))
                            throw new WrongInputArgument();

                        switch (args.actionEnum)
                        {
                            case ShareLinkArgs.ActionEnum.Create:
                                node.Link = new Link { Active = true, Permission = (byte)args.permission };
                                node.Link.Password = string.IsNullOrEmpty(args.accessCode) ? null : args.accessCode;
                                break;
                            case ShareLinkArgs.ActionEnum.Update:
                                if (!active)
                                    throw new DataException();
                                if (args.permission >= 0)
                                    node.Link.Permission = (byte)args.permission;
                                if (args.accessCode != null)
                                    node.Link.Password = args.accessCode == string.Empty ? null : args.accessCode;
                                break;
                            case ShareLinkArgs.ActionEnum.Cancel:
                                if (!active)
                                    throw new DataException();
                                node.Link.Active = false;
                                break;
                            default:
                                throw new WrongInputArgument();
                        }
                        Touch(node);
                        node.Link.Revision = node.Revision;
                        if (node.Link.Active)
                            response.Details[hash] = new ShareLinkInfo();
                    }
                    catch (Exception e) when (e is DataException || e is OperationException)
                    {
                        response.SetError(hash, e.ToErrorResponse());
                    }
                }
                response.RevisionStateDesc = StateOf();
            }
            OnChanged();
            return response;
        }

        /// <summary>
        /// Appends one chunk (start, total: its Content-Range) to the upload of the file part
        /// partName; start 0 begins a new upload. Returns the upload's id.
        /// </summary>
        public string Upload(string partName, string target, byte[] data, long start, long total)
        {
            lock (_sync)
            {
                Live(target);
                var transfer = start == 0
                    ? new Transfer { Id = Guid.NewGuid().ToString("N"), PartName = partName, Target = target, Total = total }
                    : _state.Transfers.FirstOrDefault(x => x.PartName == partName && x.Length == start && x.Length < x.Total);
                if (transfer == null || transfer.Total != total || transfer.Target != target || start + data.Length > total)
                    throw new WrongInputArgument();

                if (start == 0)
                    _state.Transfers.Add(transfer);
                using (var blob = new FileStream(BlobPath(transfer.Id), start == 0 ? FileMode.Create : FileMode.Append))
                {
                    blob.Write(data, 0, data.Length);
                }
                transfer.Length += data.Length;
                Save();
                return transfer.Id;
            }
        }
        #endregion

        #region Helpers
        private Node Find(string hash)
        {
            Node node;
            if (hash == null || !_byHash.TryGetValue(hash, out node))
                throw new DataException();
            return node;
        }

        private Node Live(string hash)
        {
            var node = Find(hash);
            if (node.Trashed)
                throw new TargetHasBeenDeleted(node.Id);
            return node;
        }

        private IEnumerable<Node> Children(Node folder)
        {
            return _state.Nodes.Where(x => x.PId == folder.Id && !x.Trashed);
        }

        private string PathOf(Node node)
        {
            return (node.PId == 0 ? string.Empty : PathOf(_byId[node.PId])) + "/" + node.Name;
        }

        private string BlobPath(string contentId)
        {
            return Path.Combine(_blobFolder, contentId);
        }

        private static string NewHash()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Refuses a name that no client could store, or one a live sibling other than self has
        /// (names are compared as Windows does, ignoring case).
        /// </summary>
        private void CheckFreeName(Node parent, string name, Node self)
        {
            if (string.IsNullOrWhiteSpace(name) || name == "." || name == ".." ||
                name.Any(c => c < ' ' || InvalidNameChars.IndexOf(c) >= 0))
                throw new WrongInputArgument();

            Func<string, bool> taken = x => Children(parent).Any(c => c != self && string.Equals(c.Name, x, StringComparison.OrdinalIgnoreCase));
            if (!taken(name))
                return;

            var possible = name;
            for (var i = 1; taken(possible); i++)
                possible = Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name);
            throw new NameAlreadyInUse(name, possible);
        }

        /// <summary>
        /// Takes a finished upload to target as the file's content; size -1 takes the upload's
        /// size, transferId "0" is empty content.
        /// </summary>
        private void SetContent(Node node, long size, string transferId, string target)
        {
            if (transferId == "0")
            {
                if (size > 0)
                    throw new WrongInputArgument();
                node.ContentId = "0";
                node.Size = 0;
                return;
            }

            var transfer = _state.Transfers.FirstOrDefault(x => x.Id == transferId);
            if (transfer == null)
                throw new DataException();
            if (transfer.Length < transfer.Total)
                throw new FileContentNotAvailable(node.Id);
            if (transfer.Target != target || (size >= 0 && size != transfer.Total))
                throw new WrongInputArgument();

            _state.Transfers.Remove(transfer);
            node.ContentId = transfer.Id;
            node.Size = transfer.Total;
        }

        /// <summary>
        /// Raises the revision for a change of node and keeps the tree.
        /// </summary>
        private void Touch(Node node)
        {
            node.Revision = ++_state.Revision;
            node.Modified = DateTime.UtcNow;
            Save();
        }

        private void Save()
        {
            var tmp = _stateFile + ".tmp";
            File.WriteAllText(tmp, JsonConvert.SerializeObject(_state));
            if (File.Exists(_stateFile))
                File.Delete(_stateFile);
            File.Move(tmp, _stateFile);
        }

        private void OnChanged()
        {
            var handler = Changed;
            if (handler != null)
                handler(this);
        }

        private ObjectModel Model(Node node)
        {
            var parentHash = node.PId == 0 ? null : _byId[node.PId].Hash;
            ObjectModel model;
            if (node.IsFolder)
            {
                var children = Children(node).ToList();
                model = new DirectoryModel(node.Name, node.Hash, parentHash, UserGuid, node.Modified, string.Empty, 0,
                    children.Count(x => !x.IsFolder), children.Count(x => x.IsFolder));
            }
            else
            {
                model = new FileModel(node.Name, node.Size, node.Modified, node.Hash, parentHash, UserGuid, string.Empty,
                    MimeMapping.GetMimeMapping(node.Name)) { ContentId = node.ContentId };
            }

            model.Id = node.Id;
            model.PId = node.PId;
            model.Path = PathOf(node);
            model.Revision = node.Revision;
            model.IsDeleted = node.Trashed;
            model.IsShared = node.Link != null && node.Link.Active;
            model.ShareInfo = model.IsShared ? new ShareLinkInfo() : null;
            return model;
        }
        #endregion

        #region Kept state
        private class State
        {
            public long Revision;
            public long GroupRevision;
            public long NextId;
            public List<Node> Nodes = new List<Node>();
            public List<string> Tokens = new List<string>();
            public List<Transfer> Transfers = new List<Transfer>();
        }

        private class Node
        {
            public long Id;
            public long PId;
            public string Hash;
            public string Name;
            public bool IsFolder;
            public long Size;
            public string ContentId;
            public long Revision;
            public bool Trashed;
            public DateTime Modified;
            public List<Place> OldPlaces = new List<Place>();
            public Link Link;
        }

        /// <summary>
        /// Where an item was before the rename of that revision.
        /// </summary>
        private class Place
        {
            public long Revision;
            public string Name;
            public string Path;
        }

        private class Link
        {
            public bool Active;
            public byte Permission;
            public string Password;
            public long Revision;
        }

        private class Transfer
        {
            public string Id;
            public string PartName;
            public string Target;
            public long Length;
            public long Total;
        }
        #endregion
    }
}
