/*
 * A state that carries a news title and link. Its Equals treats any two news states as equal,
 * whatever their ids, urls or titles.
 */
namespace CyleNo.WinApp.BLL.Events
{
    public class CyleNoNews : AppState
    {
        public CyleNoNews(string url, string title)
        {
            this.url = url;
            this.title = title;
        }

        public string url { get; private set; }
        public string title { get; private set; }

        public override string ToString()
        {
            return "CyleNoNews";
        }

        public override bool Equals(AppState other)
        {
            return other is CyleNoNews;
        }
    }
}
