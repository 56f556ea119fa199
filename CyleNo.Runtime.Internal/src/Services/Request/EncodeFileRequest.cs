/*
 * Describes the encoding of one file: account and file IDs, local path, size, a new-file flag,
 * encoding parameters and a lock. The constructor fixes every value and the class exposes them
 * read-only.
 */
using CyleNo.Runtime.Interfaces.Requests;
using System.Threading;

namespace CyleNo.Runtime.Internal.Services.Request
{
    public class EncodeFileRequest
    {
        private readonly string _filePath;
        private readonly IEncodingParameters _inputParams;
        private readonly long _fileId;
        private readonly long _accountId;
        private readonly long _size;
        private readonly bool _isNew;
        /// <summary>
        /// The class neither creates nor disposes this lock, and every request built with the same
        /// instance shares it.
        /// </summary>
        private readonly ReaderWriterLockSlim _locker;

        public EncodeFileRequest(long accountId, long fileId, string filePath, long size, bool isNew, IEncodingParameters inputParams, ReaderWriterLockSlim locker)
        {
            this._accountId = accountId;
            this._fileId = fileId;
            this._filePath = filePath;
            this._size = size;
            this._isNew = isNew;
            this._inputParams = inputParams;
            this._locker = locker;
        }

        public string FilePath { get { return this._filePath; } }
        public long FileId { get { return this._fileId; } }
        public long AccountId { get { return _accountId; } }

        public bool IsNew { get { return this._isNew; } }

        /// <summary>
        /// The reference is stored as passed, so later changes made through a settable
        /// implementation such as EncodingParameters show up here.
        /// </summary>
        public IEncodingParameters EncodingParams { get { return this._inputParams; } }

        public ReaderWriterLockSlim Locker { get { return this._locker; } }

        public long Size { get { return _size; } }
    }
}
