using System;

namespace CyleNo.WinApp.BLL.Utilities
{
    /// <summary>
    /// Bit flags that can be combined with a bitwise OR. None (0) uses the system defaults, and
    /// each other value sets one bit, so any combination of them is a distinct value.
    /// </summary>
    [Flags]
    public enum ThumbnailOptions
    {
        /// <summary>Use the system defaults for thumbnail creation.</summary>
        None = 0,
        /// <summary>Returns a bitmap that is greater than or equal in size to the requested size. If this flag is not specified, the thumbnail provider will return a bitmap that is smaller than or equal to the size requested. Mostly this does not have any effect on the number of bits-per-pixel (bpp) contained in the returned image, but in some cases, if cached images are returned they may have a higher bpp than was requested.</summary>
        BiggerSizeOk = 0x00000001,
        /// <summary>Examine only the associated file on disk for a thumbnail or icon. </summary>
        InMemoryOnly = 0x00000002,
        /// <summary>Returns only the file icon as opposed to the thumbnail or generic icon.</summary>
        IconOnly = 0x00000004,
        /// <summary>Returns only the thumbnail of a file as opposed to the icon. This option does not prevent the return of a generic icon. Retrieving just the cached thumbnail might improve performance.</summary>
        ThumbnailOnly = 0x00000008,
        /// <summary>Retrieve the cached thumbnail only. Do not extract a thumbnail.</summary>
        InCacheOnly = 0x00000010
    }
}
