/*
 * Equality comparer that treats two ObjectProperties as the same item when their UId strings
 * match, ignoring every other field.
 */
using System.Collections.Generic;

namespace CyleNo.WinApp.BLL.Repository
{
    public class ObjectPropertiesComparer : IEqualityComparer<ObjectProperties>
    {
        public bool Equals(ObjectProperties x, ObjectProperties y)
        {
            return x.UId == y.UId;
        }

        public int GetHashCode(ObjectProperties obj)
        {
           return obj.UId.GetHashCode();
        }
    }
}
