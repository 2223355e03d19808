/*
 * Extends the shared base type of miscellaneous client options with the salt string used when
 * pairwise subject IDs are generated.
 */
using System.ComponentModel;

namespace GalviZa.Manager.BusinessLogic.MCP.Models.Client
{
    [Description("Contains options for other settings of the client")]
    public class ClientOthersMcpDto : BaseClientOthersMcpDto
    {
        [Description("The salt value used when generating pairwise subject IDs")]
        public string PairWiseSubjectSalt { get; set; }
    }
}
