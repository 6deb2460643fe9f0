/*
 * Holds a role's integer id and name, with an integer sort position.
 */
namespace VBECS.RepositoryDomain.Entities
{
    public class UserRole
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int SortOrder { get; set; }
    }
}
