/*
 * Settable ISearchRequest that holds an operation filter, a sort field and direction, int Offset
 * and Length for paging, a keyword and a ForceSync flag.
 */
using CyleNo.Runtime.Internal.FileSystemRep;
using CyleNo.Runtime.Interfaces.Requests;

namespace CyleNo.Runtime.Internal.Services.Request
{
    public class SearchRequest : ISearchRequest
    {
        public FileOperationEnum Operation { get; set; }
        public SortByType SortBy { get; set; }
        public bool IsDescending { get; set; }
        public int Offset { get; set; }
        public int Length { get; set; }
        public string Keyword { get; set; }
        public bool ForceSync { get; set; }
    }
}
