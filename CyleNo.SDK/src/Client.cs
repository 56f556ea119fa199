namespace CyleNo.SDK
{
    /// <summary>
    /// The signed-in user's way to the server: one holder per API area, all sending the token of
    /// the given OAuth.
    /// </summary>
    public class Client
    {
        public Client(OAuth oauth)
        {
            OAuth = oauth;
            FileApi = new FileApi(oauth);
            CustomerApi = new CustomerApi(oauth);
            GroupApi = new GroupApi(oauth);
            SharelinkApi = new SharelinkApi(oauth);
        }

        public OAuth OAuth { get; private set; }
        public FileApi FileApi { get; private set; }
        public CustomerApi CustomerApi { get; private set; }
        public GroupApi GroupApi { get; private set; }
        public SharelinkApi SharelinkApi { get; private set; }
    }
}
