using System;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Repository
{
    /// <summary>
    /// One file or folder as the client records it: its server identity (GlobalId/GlobalHash and the
    /// parent's), its place under the user root (Path is the parent's relative path), its content
    /// (BlobId, MD5, Size) and a state id. Each value is stored as one element of a Prop row.
    /// </summary>
    public class ObjectProperties
    {
        /// <summary>
        /// The string fields start empty, as a stored entry reads back, so an entry that was never
        /// given them (an activity) can still be written.
        /// </summary>
        protected ObjectProperties(string uid)
        {
            UId = uid;
            GlobalHash = GlobalPHash = BlobId = MD5 = string.Empty;
        }

        public string UId { get; private set; }

        public long GlobalId { get; protected set; }

        public string GlobalHash { get; set; }

        public long GlobalPId { get; protected set; }

        public string GlobalPHash { get; set; }

        public string Name { get; protected set; }

        /// <summary>
        /// The relative path of the parent folder, not of the item itself.
        /// </summary>
        public string Path { get; protected set; }

        public long Size { get; protected set; }

        public bool IsFolder { get; protected set; }

        public bool IsSharedViaSharelink { get; protected set; }

        public DateTime LastModifiedOn { get; set; }

        public int StateId { get; protected set; }

        /// <summary>
        /// The state is kept as StateId, which is what gets stored.
        /// </summary>
        public ObjectState State
        {
            get { return (ObjectState)StateId; }
            protected set { StateId = (int)value; }
        }

        public string BlobId { get; protected set; }

        public string MD5 { get; protected set; }

        public long Revision { get; protected set; }

        /// <summary>
        /// The item's own relative path, e.g. "\cyleno\docs" for the folder docs under "\cyleno".
        /// </summary>
        public string PathAndName
        {
            get { return WellDefPath.NormalizeRelativePath(Path + System.IO.Path.DirectorySeparatorChar + Name); }
        }

        /// <summary>
        /// One "name: value" line per field, each indented by the given number of spaces.
        /// </summary>
        public string PrettyPrint(int indent)
        {
            string pad = new string(' ', indent);
            return string.Join(Environment.NewLine, new[]
                {
                    pad + "UId: " + UId,
                    pad + "GId: " + GlobalId,
                    pad + "GHash: " + GlobalHash,
                    pad + "GPId: " + GlobalPId,
                    pad + "GPHash: " + GlobalPHash,
                    pad + "Name: " + Name,
                    pad + "Path: " + Path,
                    pad + "Size: " + Size,
                    pad + "Folder: " + IsFolder,
                    pad + "BId: " + BlobId,
                    pad + "MD5: " + MD5,
                    pad + "Date: " + LastModifiedOn,
                    pad + "State: " + State,
                    pad + "Rev: " + Revision,
                    pad + "IsSharedViaSharelink: " + IsSharedViaSharelink
                });
        }

        /// <summary>
        /// Copies every field but the UId into target.
        /// </summary>
        public void AssignTo(ObjectProperties target)
        {
            target.init(GlobalId, GlobalHash, GlobalPId, GlobalPHash, Name, Path, Size, IsFolder, BlobId, MD5,
                LastModifiedOn, StateId, Revision, IsSharedViaSharelink);
        }

        protected void init(long gId, string gHash, long parentGId, string parentGHash, string name, string relativePath,
            long size, bool isFolder, string blobId, string md5, DateTime lastModified, int stateId, long revisionId,
            bool isSharedViaSharelink = false)
        {
            GlobalId = gId;
            GlobalHash = gHash;
            GlobalPId = parentGId;
            GlobalPHash = parentGHash;
            Name = name;
            Path = relativePath;
            Size = size;
            IsFolder = isFolder;
            BlobId = blobId;
            MD5 = md5;
            LastModifiedOn = lastModified;
            StateId = stateId;
            Revision = revisionId;
            IsSharedViaSharelink = isSharedViaSharelink;
        }
    }
}
