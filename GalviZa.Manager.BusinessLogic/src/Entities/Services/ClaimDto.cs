namespace GalviZa.Manager.BusinessLogic.Entities.Services
{
    /// <summary>
    /// A claim as the console sends and receives it: a type and a value.
    /// </summary>
    public class ClaimDto
    {
        public ClaimDto()
        {
        }

        public ClaimDto(string type, string value)
        {
            Type = type;
            Value = value;
        }

        public string Type { get; set; }

        public string Value { get; set; }
    }
}
