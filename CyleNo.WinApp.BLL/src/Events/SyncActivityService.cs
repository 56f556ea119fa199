/*
 * Keeps the most recent sync activities in a capped queue and mirrors them to the user's activity
 * file. Each Enqueue writes the new item through the Serializer handler attached in the
 * constructor. An evicted item is deleted from the same file. init reloads the queue from the file
 * without raising events. A reference count decides when Serializer is detached for good.
 */
using log4net;
using CyleNo.WinApp.BLL.Persistent;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Utilities;
using System.Collections.Concurrent;
using System.Linq;

namespace CyleNo.WinApp.BLL.Events
{
    public class SyncActivityService
        : QueueServiceCenter<ObjectProperties>
    {
        private IObjectPropertiesRepositoryTable _repo;
        private ActivityEventHandler _serializerHandler;
        /// <summary>
        /// Starts at 0; only DecreaseReference reading exactly 0 detaches Serializer.
        /// </summary>
        private volatile int _referenceCounter;
        protected readonly UserFileSystemContext _fileSystemContext;

        public SyncActivityService(UserFileSystemContext fileSystemContext)
            : base()
        {
            this._fileSystemContext = fileSystemContext;
            _repo = RepositoryTableFactory.CreateOrGetObjectRepositoryTable();
            _serializerHandler = new ActivityEventHandler(Serializer);
            this.activityEventHandler += _serializerHandler;
            _referenceCounter = 0;
        }

        public void IncreaseReference()
        {
            this._referenceCounter++;
        }

        /// <summary>
        /// Example: after IncreaseReference twice, the second DecreaseReference reaches 0 and
        /// detaches Serializer. The field is set to null and nothing here attaches it again. A
        /// decrease from 0 gives -1 and detaches nothing.
        /// </summary>
        public void DecreaseReference()
        {
            this._referenceCounter--;


            if (this._referenceCounter == 0)
            {
                if (this._serializerHandler != null)
                {
                    this.activityEventHandler -= _serializerHandler;
                    this._serializerHandler = null;
                }
            }
        }

        public void IncreaseReferenceBy(int step)
        {
            this._referenceCounter += step;
        }

        public override bool Enqueue(ObjectProperties obj)
        {
            // Runs under the queue lock before the new item is appended, so the file deletion of
            // the oldest entry comes before Serializer writes the new one.
            return this.EnqueueAndMaintainLimit(obj, (ObjectProperties x) =>
            {
                this._repo.DeleteObjectProperties(this._fileSystemContext.UserActivityFileFullPath, x);
            });
        }

        public void init()
        {
            // wipe out the previous queue
            this.Clear();

            // Duplicates are removed with ObjectPropertiesComparer, and at most the first 20
            // loaded records are kept. Enqueueing straight into the queue raises no event, so
            // nothing is written back to the file.
            foreach (var o in (from x in _repo.LoadObjectProperties<SyncActivity>(this._fileSystemContext.UserActivityFileFullPath).Distinct(new ObjectPropertiesComparer())
                               // discard any duplicated ones
                               select x).Take(_activitiesUpperbound))
            {
                this._typeSafeRep.Enqueue(o);
            }
        }

        public void Serializer(object sender, ObjectProperties obj)
        {
            string userActivityFile = this._fileSystemContext.UserActivityFileFullPath;

            this._repo.UpdateObjectProperties(userActivityFile, obj);
        }

        #region Helper Function
        public void Update(ObjectProperties obj)
        {
            // Writes only if this exact instance is in the queue; an equal but separate object is
            // ignored.
            if (this._typeSafeRep.Any(x => {
                return object.ReferenceEquals(obj, x);
            }))
            {
                string xmlFile = this._fileSystemContext.UserActivityFileFullPath;
                _repo.UpdateObjectProperties(xmlFile, obj);
            }
        }
        #endregion
    }
}
