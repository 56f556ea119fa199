/*
 * Plain favorite, grace-deleted, perm-deleted and read-only flags, all false until set.
 */
namespace CyleNo.Runtime.Internal.Services.Request
{
    public class UpdatePropertyRequest
    {
        public bool IsFavorite { get; set; }
        public bool IsGraceDeleted { get; set; }
        public bool IsPermDeleted { get; set; }
        public bool IsReadOnly { get; set; }
    }
}
