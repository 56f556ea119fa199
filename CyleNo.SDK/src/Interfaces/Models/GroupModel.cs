namespace CyleNo.SDK.Interfaces.Models
{
    /// <summary>
    /// A group the signed-in user belongs to. Id identifies the group.
    /// </summary>
    public class GroupModel
    {
        public int Id { get; set; }
        public int AdminId { get; set; }
        public string Name { get; set; }
        public int MemberCount { get; set; }
        public bool IsAdmin { get; set; }
        public string Desc { get; set; }
    }
}
