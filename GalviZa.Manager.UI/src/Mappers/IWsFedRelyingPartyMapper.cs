using GalviZa.Manager.BusinessLogic.Interfaces.Mappers;
using GalviZa.Manager.Models;
using Cydetra.WsFederation.EntityFramework.Entities;

namespace GalviZa.Manager.Mappers
{
    /// <summary>
    /// Maps a stored WS-Federation relying party to the screen's model and back.
    /// </summary>
    public interface IWsFedRelyingPartyMapper :
        IMapper<RelyingParty, WsFedRelyingPartyDto>,
        IMapper<WsFedRelyingPartyDto, RelyingParty>
    {
    }
}
