/*
 * Defines the volume id prefixes as constants and gathers seven of them into the VolumeIDs array.
 * A volume count limit and a shared zero-length string array sit alongside them.
 */
namespace CyleNo.Connector
{
    public static class ResourceStrings
    {
        public const string UserPrimaryVolumeId = "w0_";
        public const string ShareLinkDelegateVolumeId = "w1_";
        public const string GroupDelegateVolumeId = "w2_";
        public const string UserRecentVolumeId = "w9_";
        public const string UserFavoriteVolumeId = "w8_";
        public const string UserOwnShareLinkVolumeId = "w7_";
        public const string UserTrashVolumeId = "w6_";
        public const int MaxVolumeNumber = 10;

        /// <summary>
        /// The order here is w0, w1 and w2, then w9 down to w6, which is not the numeric order of
        /// the prefixes.
        /// </summary>
        public static string[] VolumeIDs =
        {
            UserPrimaryVolumeId,
            ShareLinkDelegateVolumeId,
            GroupDelegateVolumeId,
            UserRecentVolumeId,
            UserFavoriteVolumeId,
            UserOwnShareLinkVolumeId,
            UserTrashVolumeId
        };

        public static string[] EmptyStringSet = new string[0];
    }
}
