namespace GalviZa.Manager.Models
{
    /// <summary>
    /// A role: its id, name, description and reserved flag.
    /// </summary>
    public class RoleDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Reserved { get; set; }
    }
}
