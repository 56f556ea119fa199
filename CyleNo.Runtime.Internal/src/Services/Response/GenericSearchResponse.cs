/*
 * A sequence of items of any type plus a separate int Total; Items stays null until set.
 */
using System.Collections.Generic;

namespace CyleNo.Runtime.Internal.Services.Response
{
    public class GenericSearchResponse<T>
    {
        public IEnumerable<T> Items { get; set; }
        public int Total { get; set; }
    }
}
