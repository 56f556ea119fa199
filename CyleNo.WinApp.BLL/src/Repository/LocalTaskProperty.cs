/*
 * Builds LocalTaskProperty records, a TaskProperty for locally observed changes, in three ways.
 * Fresh ones get a new GUID uid and the current time. Clones copy an existing ObjectProperties
 * under a new uid and a given state. Restored ones come from Load, which keeps a stored uid and
 * passes the stored fields to the base init.
 */
using System;

using System.IO;


namespace CyleNo.WinApp.BLL.Repository
{
    public class LocalTaskProperty : TaskProperty
    {
        protected LocalTaskProperty(string uid)
            : base(uid)
        {
        }

        public LocalTaskProperty(string name, string relativePath, bool isFolder, ObjectState state)
            : base(System.Guid.NewGuid().ToString())
        {
            Name = name;
            Path = relativePath;
            IsFolder = isFolder;
            State = state;
            LastModifiedOn = DateTime.Now;
        }

        /// <summary>
        /// Chains to the main constructor with state LocallyRenamed, so it also gets a new uid and
        /// the current timestamp.
        /// </summary>
        public LocalTaskProperty(string name, string oldName, string relativePath, bool isFolder)
            : this(name, relativePath, isFolder, ObjectState.LocallyRenamed)
        {
            //save back-be-renamed name
            GlobalHash = oldName;
        }

        public static LocalTaskProperty Clone(ObjectProperties source, ObjectState state)
        {
            LocalTaskProperty cloned = new LocalTaskProperty(System.Guid.NewGuid().ToString());
            // AssignTo runs before State and LastModifiedOn are set, so the copied values for
            // those two are overwritten by the given state and the current time.
            source.AssignTo(cloned);
            cloned.State = state;
            cloned.LastModifiedOn = DateTime.Now;
            return cloned;
        }

        public static LocalTaskProperty Load(string uid, long gId, string gHash, long parentGId, string parentGHash, string name, string relativePath, long size, bool isFolder, string blobId, string md5, DateTime lastModified, int stateId, long revisionId)
        {
            LocalTaskProperty property = new LocalTaskProperty(uid);
            property.init(gId, gHash, parentGId, parentGHash, name, relativePath, size, isFolder, blobId, md5, lastModified, stateId, revisionId);

            return property;
        }
    }
}
