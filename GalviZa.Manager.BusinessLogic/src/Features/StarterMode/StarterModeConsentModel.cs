/*
 * A record of the user who consented to starter mode and when. As an authorization resource it
 * reports the type StarterModeConsent and uses Id as its identifier.
 */
using System;
using GalviZa.Manager.BusinessLogic.Interfaces;

namespace GalviZa.Manager.BusinessLogic.Features.StarterMode
{
    public class StarterModeConsentModel : IAuthorizationResource
    {
        public string ResourceType => "StarterModeConsent";
        public string ResourceIdentifier => Id;

        public string Id { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public DateTime DateOfConsent { get; set; }
    }
}
