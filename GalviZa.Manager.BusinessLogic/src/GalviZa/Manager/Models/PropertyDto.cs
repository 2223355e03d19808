namespace GalviZa.Manager.Models
{
    /// <summary>
    /// One custom property of a client or resource.
    /// </summary>
    public class PropertyDto
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
