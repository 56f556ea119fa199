/*
 * Plain record of one group's fields, filled from a GroupModel by MapFromGroupModel. The class
 * also serves as its own equality comparer, so an instance passed to Except or a hash set treats
 * two groups as equal whenever their Id matches.
 */
using System.Collections.Generic;
using CyleNo.SDK.Interfaces.Models;

namespace CyleNo.WinApp.BLL.Repository
{
     public class GroupMetadata:IEqualityComparer<GroupMetadata>
    {
         public int AdminId
         {
             get;
             set;
         }


         public int Id
         {
             get;
             set;
         }

         public string Name
         {
             get;
             set;
         }

         public int MemberCount
         {
             get;
             set;
         }

         public bool IsAdmin
         {
             get;
             set;
         }

         public string Desc
         {
             get;
             set;
         }

         public static GroupMetadata MapFromGroupModel(GroupModel model)
         {
             return new GroupMetadata() {AdminId = model.AdminId,Id = model.Id,Name = model.Name,MemberCount = model.MemberCount,IsAdmin = model.IsAdmin,Desc = model.Desc};
         }

        /// <summary>
        /// Only Id is compared, so two entries with the same Id but a different Name or MemberCount
        /// count as the same group.
        /// </summary>
        public bool Equals(GroupMetadata x, GroupMetadata y)
        {
            return x.Id == y.Id;
        }

        public int GetHashCode(GroupMetadata obj)
        {
            return obj.Id;
        }
    }
}
