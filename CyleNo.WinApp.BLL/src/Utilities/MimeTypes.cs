using System.Web;

namespace CyleNo.WinApp.BLL.Utilities
{
    public static class MimeTypes
    {
        /// <summary>
        /// Taken from the file name's extension; an unknown one gives "application/octet-stream".
        /// </summary>
        public static string GetContentType(string fileName)
        {
            return MimeMapping.GetMimeMapping(fileName);
        }
    }
}
