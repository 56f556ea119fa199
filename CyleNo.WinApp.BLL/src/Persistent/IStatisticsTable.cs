/*
 * Loads Statistics from a file and updates one element of it, chosen by ElementEnum.
 */
using CyleNo.WinApp.BLL.Repository;

namespace CyleNo.WinApp.BLL.Persistent
{
    public interface IStatisticsTable
    {
        Statistics Load(string xmlFile);

        bool Update(string xmlFile, Statistics stat, Statistics.ElementEnum elemPos);
    }
}
