/*
 * Checks object models that come from the server before they are added or deleted locally. It
 * turns a model into a RemoteTaskProperty whose parent path is relative to the user's root, and
 * queues that property as a schedule task. ApplyNotification chains MakeProperties and
 * AddScheduleTask, and it reduces any exception to a logged error and a false result.
 */
using System;
using System.IO;

using log4net;

using CyleNo.Connector.Model;
using CyleNo.WinApp.BLL.Policy;
using CyleNo.WinApp.BLL.Repository;
using CyleNo.WinApp.BLL.Users;
using CyleNo.WinApp.BLL.Utilities;

namespace CyleNo.WinApp.BLL.Extensions
{
    public static class ObjectModelExtension
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ObjectModelExtension));

        /// <summary>
        /// The checks run in this order: an id of zero or less, an empty name, a name holding any
        /// character from Path.GetInvalidFileNameChars, or an empty hash fails first. Then a
        /// deleted model fails, and then a model with no path fails.
        /// </summary>
        public static bool IsValidAddModel(this ObjectModel model)
        {
            //rigorous check
            if (model.Id <= 0 || string.IsNullOrEmpty(model.Name) ||
                model.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || string.IsNullOrEmpty(model.Hash))
            {
                _logger.Error("An object model from the server is not valid.");
                return false;
            }

            // A deleted model is refused for adding but, unlike the other failures, is not logged
            // as an error.
            if (model.IsDeleted)
            {
                return false;
            }

            //rigorous check
            if (string.IsNullOrEmpty(model.Path))
            {
                _logger.Error("Server returns data without path");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the same id, name, hash and path checks as IsValidAddModel but skips the IsDeleted
        /// test, so a deleted model can pass.
        /// </summary>
        public static bool IsValidDeleteModel(this ObjectModel model)
        {
            //rigorous check
            if (model.Id <= 0 || string.IsNullOrEmpty(model.Name) ||
                model.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || string.IsNullOrEmpty(model.Hash))
            {
                _logger.Error("An object model from the server is not valid.");
                return false;
            }

            //rigorous check
            if (string.IsNullOrEmpty(model.Path))
            {
                _logger.Error("Server returns data without path");
                return false;
            }

            return true;
        }

        public static RemoteTaskProperty MakeProperties(
                                                   this ObjectModel model,
                                                   UserFileSystemContext fileSystemContext,
                                                   bool isAdded = true
            )
        {
            // The shared flag depends only on whether share info is present, not on the model's
            // type.
            bool isShared = model.ShareInfo != null;

            bool isFolder;
            string digest;
            // Any model that is not a FileModel is treated as a folder with an empty digest; a
            // file's digest is its ContentId.
            var fileModel = model as FileModel;
            if (fileModel == null)
            {
                isFolder = true;
                digest = string.Empty;
            }
            else
            {
                isFolder = false;
                digest = fileModel.ContentId;
            }

            var wellDefPath = new WellDefPath(fileSystemContext);
            // For example, with root C:\U and a full path of C:\U\docs\a.txt, GetDirectoryName
            // gives C:\U\docs, and cutting the root's length leaves \docs as the parent relative
            // path, as long as normalising leaves the path unchanged.
            string parentFullPath = Path.GetDirectoryName(
                                               wellDefPath.GetFullPath(
                                                                  fileSystemContext.UserFileSystemLocation, model.Path));
            string parentRelativePath = fileSystemContext.GetRelativePathToUserRoot(parentFullPath);

            return new RemoteTaskProperty(
                                          model.Id,
                                          model.Hash,
                                          model.PId,
                                          model.ParentHash,
                                          model.Name,
                                          parentRelativePath,
                                          model.Size,
                                          isFolder,
                                          digest,
                                          model.Revision,
                                          isAdded,
                                          isShared);
        }

        /// <summary>
        /// The result is true whenever no exception escapes; the bool returned by AddScheduleTask
        /// is not read. isAdded is passed through to the property unchanged.
        /// </summary>
        public static bool ApplyNotification(this ObjectModel changedModel, UserFileSystemContext fileSystemContext, bool isAdded)
        {
            bool successful = true;
            try
            {
                new ScheduleTask(changedModel.MakeProperties(fileSystemContext, isAdded)).AddScheduleTask(fileSystemContext);
            }
            catch (Exception e)
            {
                successful = false;
                _logger.Error(e);
            }

            return successful;
        }
    }
}
