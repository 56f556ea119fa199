/*
 * Loads and updates a SyncStatus stored at a given file path.
 */
using CyleNo.WinApp.BLL.Users;

namespace CyleNo.WinApp.BLL.Persistent
{
    public interface ISyncStatusRepo
    {
        SyncStatus Load(string xmlFile);

        bool Update(string xmlFile, SyncStatus stat);
    }
}
