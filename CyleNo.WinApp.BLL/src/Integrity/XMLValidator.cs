/*
 * Declares a class whose only member is an empty constructor.
 */
namespace CyleNo.WinApp.BLL.Integrity
{
    public class XMLValidator
    {
        public XMLValidator()
        {
        }
    }
}
