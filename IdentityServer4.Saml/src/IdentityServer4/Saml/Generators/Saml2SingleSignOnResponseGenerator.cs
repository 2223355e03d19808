/*
 * Builds the SAML Response that carries a signed-in user's assertion for a validated single
 * sign-on request. CreateResponse, called by the base response generator, checks the request,
 * gathers claims and chooses the NameID. It then puts subject confirmation, audience conditions,
 * attributes and an authentication statement into one assertion. Claims come from the profile
 * service for the claim types of the client's enabled identity resources, and are renamed through
 * the SP's claim mapping; unmapped claims are dropped. The finished response goes to the custom
 * generator last, so it can change anything the standard steps set.
 */
using IdentityServer4.Saml.Configuration;
using IdentityServer4.Saml.Generators.Interfaces;
using IdentityServer4.Saml.Models;
using IdentityServer4.Saml.Services.Interfaces;
using IdentityServer4.Saml.Validation.Models;
using IdentityModel;
using IdentityServer4.Extensions;
using IdentityServer4.Saml.Extensions;
using IdentityServer4.Models;
using IdentityServer4.Stores;
using IdentityServer4.Validation;

using Microsoft.Extensions.Logging;

using Cydetra.IdentityModel.Metadata;
using Microsoft.IdentityModel.Tokens.Saml2;

using IdentityServer4.Saml.Exceptions;
using IdentityServer4.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace IdentityServer4.Saml.Generators
{
    public class Saml2SingleSignOnResponseGenerator : BaseResponseGenerator, ISaml2SingleSignOnResponseGenerator
    {
        private readonly IDateTimeService dateTimeService;
        private readonly IResourceStore resourceStore;
        private readonly IProfileService profileService;
        private readonly SamlIdpOptions samlOptions;
        /// <summary>
        /// Receives the finished response and the request in CreateResponse, and its result
        /// replaces that response.
        /// </summary>
        private readonly ICustomSaml2SingleSignOnGenerator customResponseGenerator;
        private readonly ILogger<ISaml2SingleSignOnResponseGenerator> logger;
        
        public Saml2SingleSignOnResponseGenerator(
            ISamlBindingService bindingService,
            IDateTimeService dateTimeService,
            ISamlSigningService signingService,
            ISamlEncryptionService encryptionService,
            IKeyMaterialService keys,
            IResourceStore resourceStore,
            IProfileService profileService,
            SamlIdpOptions samlOptions,
            ICustomSaml2SingleSignOnGenerator customResponseGenerator,
            ILogger<ISaml2SingleSignOnResponseGenerator> logger,
            SigningOptions signingOptions = null
            )
            : base(bindingService, signingService, encryptionService, keys, logger, signingOptions)
        {
            this.dateTimeService = dateTimeService ?? throw new System.ArgumentNullException(nameof(dateTimeService));
            this.resourceStore = resourceStore ?? throw new System.ArgumentNullException(nameof(resourceStore));
            this.profileService = profileService ?? throw new System.ArgumentNullException(nameof(profileService));
            this.samlOptions = samlOptions ?? throw new System.ArgumentNullException(nameof(samlOptions));
            this.customResponseGenerator = customResponseGenerator ?? throw new System.ArgumentNullException(nameof(customResponseGenerator));
            this.logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Reads the clock once; IssueInstant, NotBefore, NotOnOrAfter and AuthenticationInstant
        /// all derive from this one value.
        /// </summary>
        protected override async Task<Saml2Response> CreateResponse(ValidatedSamlMessage request, string issuerUri)
        {
            var issueInstant = dateTimeService.GetCurrentUtcDateTime();

            // A null message and any other message type both fail here.
            var saml2Request = request.Message as Saml2Request;
            if (saml2Request == null)
            {
                throw new ArgumentException("SAMLResponse generator received invalid SAMLRequest", nameof(request.Message));
            }
            
            // A request without an Id is accepted only when the SP allows IdP-initiated SSO. In
            // that case InResponseTo is copied from the missing or empty Id.
            if (saml2Request.Id == null || string.IsNullOrEmpty(saml2Request.Id.Value))
            {
                if (!request.ServiceProvider.AllowIdpInitiatedSso)
                {
                    throw new SingleSignOnResponseGenerationException("Message Id null");
                }
            }
            
            var response = new Saml2Response
            {
                Type = "Response",
                Issuer = new EntityId(issuerUri),
                IssueInstant = issueInstant.ToSaml2DateTimeString(),
                Destination = new Uri(request.ResponseDestination.Location),
                InResponseTo = saml2Request.Id,
                Status = "urn:oasis:names:tc:SAML:2.0:status:Success"
            };

            // The assertion's issuer is the same issuer URI as the response's.
            var assertion = new Saml2Assertion(new Saml2NameIdentifier(issuerUri));
            // Claims are fetched before the NameID is chosen, because an emailAddress NameID is
            // read from them.
            var claims = await GetIssuedProfileClaims(request);
            var subject = ParseNameId(saml2Request.NameIdFormat, claims, request.Subject.GetSubjectId());

            // Bearer confirmation whose Recipient matches the response Destination. With the
            // option on, the window runs from issue time to two minutes later, such as 10:00:00 to
            // 10:02:00; with it off, only the upper bound is sent.
            var subjectConf = new Saml2SubjectConfirmation(new Uri("urn:oasis:names:tc:SAML:2.0:cm:bearer"))
            {
                SubjectConfirmationData = new Saml2SubjectConfirmationData
                {
                    InResponseTo = saml2Request.Id,
                    Recipient = new Uri(request.ResponseDestination.Location),
                    NotBefore = samlOptions.IncludeSubjectConfirmationDataNotBefore
                        ? issueInstant
                        : (DateTime?)null,
                    NotOnOrAfter = issueInstant.AddMinutes(2),
                }
            };

            subject.SubjectConfirmations.Add(subjectConf);
            assertion.Subject = subject;

            // The audience is the SP entity id text as given, through OriginalString. Conditions
            // reuse the two-minute window of the subject confirmation.
            if (Uri.TryCreate(request.ServiceProvider.EntityId, UriKind.RelativeOrAbsolute, out var audience))
            {   
                // Looks like sometime providers use urn:xxx values as Entity ID, so only include audience when valid Uri
                var conditions = new Saml2Conditions
                {
                    NotBefore = issueInstant,
                    NotOnOrAfter = issueInstant.AddMinutes(2),
                };
            
                var audienceRestriction = new Saml2AudienceRestriction(audience.OriginalString);
                conditions.AudienceRestrictions.Add(audienceRestriction);
                assertion.Conditions = conditions;
            }
            
            // Attribute names come from the mapping, so a service provider receives only the
            // claims it has mapped.
            var samlAttributes = GetSamlClaims(request, claims);
            var attributeStatement = new Saml2AttributeStatement();

            // Each claim becomes its own attribute. Two values of one claim type therefore give
            // two attributes with the same name, not one attribute with two values.
            foreach (Claim attribute in samlAttributes)
            {
                attributeStatement.Attributes.Add(new Saml2Attribute(attribute.Type, attribute.Value));
            }
            assertion.Statements.Add(attributeStatement);
                
            // The authentication context class is always Password, however the user signed in.
            // SessionIndex reuses the assertion's own Id.
            var authnStatement = new Saml2AuthenticationStatement(new Saml2AuthenticationContext(new Uri("urn:oasis:names:tc:SAML:2.0:ac:classes:Password")))
                                     {
                                         AuthenticationInstant = issueInstant,
                                         SessionIndex = assertion.Id.Value,
                                     };
            assertion.Statements.Add(authnStatement);

            response.Assertion = assertion;
                
            // custom ssoResponse Provider allow users to change the ssoResponse after the standard assertion is populated
            response = await customResponseGenerator.CreateResponseAsync(response, request);

            return response;
        }

        /// <summary>
        /// Requested claim types are the UserClaims of every enabled identity resource that matches
        /// the client's allowed scopes, flattened and possibly repeated. For example, resources
        /// listing sub and email make the profile service be asked for sub and email.
        /// </summary>
        private async Task<IList<Claim>> GetIssuedProfileClaims(ValidatedRequest request)
        {
            var scopeClaims = (await resourceStore.FindEnabledIdentityResourcesByScopeAsync(request.Client.AllowedScopes))
                .SelectMany(resource => resource.UserClaims)
                .ToList();
                
            // The caller "SAML2P" lets a profile service tell this request apart from other
            // callers.
            var ctx = new ProfileDataRequestContext
            {
                Subject = request.Subject,
                RequestedClaimTypes = scopeClaims,
                Client = request.Client,
                Caller = "SAML2P"
            };
            
            await profileService.GetProfileDataAsync(ctx);

            // The result is whatever the profile service put in IssuedClaims.
            return ctx.IssuedClaims;
        }
        
        /// <summary>
        /// Maps issued claims to SAML attribute names. With a mapping from email to mail, the claim
        /// (email, x) becomes (mail, x).
        /// </summary>
        private List<Claim> GetSamlClaims(ValidatedSamlMessage request, IEnumerable<Claim> claims)
        {
            var samlClaims = new List<Claim>();

            // Get ClaimMapping for SP (defaults to IDP claims mapping)
            var mapping = request.ServiceProvider.ClaimsMapping ?? samlOptions.DefaultClaimMapping;
            foreach (Claim claim in claims)
            {
                // Keys are matched exactly on claim type. An SP mapping replaces the IdP default
                // as a whole, not key by key.
                if (mapping.ContainsKey(claim.Type))
                {
                    samlClaims.Add(new Claim(mapping[claim.Type], claim.Value));
                }
                else
                {
                    // Unmapped types are logged and left out of the assertion.
                    logger.LogInformation($"No explicit claim type mapping for {claim.Type} configured. Skipping.", claim.Type);
                }
            }

            return samlClaims;
        }

        /// <summary>
        /// Chooses the NameID. A null or "unspecified" format falls back to
        /// DefaultNameIdentifierFormat. Unknown formats and a missing email fall back to the
        /// subject id in the default format, or in "unspecified" when that default is emailAddress.
        /// </summary>
        private Saml2Subject ParseNameId(string requestFormat, IList<Claim> claims, string subject)
        {
            // Every branch can fall back to the subject id as the NameID, so it must be present.
            if (string.IsNullOrWhiteSpace(subject))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(subject));
            }
            
            var requestedNameIdFormat = requestFormat;
            // Only null switches to the default here. An empty or whitespace format matches no
            // case below and reaches the final return.
            if (requestedNameIdFormat == null || requestedNameIdFormat == "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified")
            {
                requestedNameIdFormat = samlOptions.DefaultNameIdentifierFormat;
            }

            // Formats are compared as exact, case-sensitive strings.
            switch (requestedNameIdFormat)
            {
                case "urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress":
                {
                    // The short "email" claim type wins over the WS-Federation email address claim
                    // type when both are present.
                    string emailAddress = claims.FirstOrDefault(x => x.Type == "email")?.Value 
                            ?? claims.FirstOrDefault(x => x.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")?.Value;
                    if (string.IsNullOrWhiteSpace(emailAddress))
                    {
                        // The default format is used here, or "unspecified" when the default is
                        // emailAddress, so the SP is never told a subject id is an email.
                        var fallbackFormat = samlOptions.DefaultNameIdentifierFormat == requestedNameIdFormat
                            ? "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified"
                            : samlOptions.DefaultNameIdentifierFormat;
                        return new Saml2Subject(new Saml2NameIdentifier(subject, new Uri(fallbackFormat)));
                    }
                    return new Saml2Subject(new Saml2NameIdentifier(emailAddress, new Uri(requestedNameIdFormat)));
                }
                case "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified":
                case "urn:oasis:names:tc:SAML:2.0:nameid-format:transient":
                case "urn:oasis:names:tc:SAML:2.0:nameid-format:persistent":
                    // These three formats all carry the subject id unchanged, so transient and
                    // persistent NameIDs hold the same value.
                    return new Saml2Subject(new Saml2NameIdentifier(subject, new Uri(requestedNameIdFormat)));
            }

            // Any other requested format gets the subject id in the configured default format.
            return new Saml2Subject(new Saml2NameIdentifier(subject, new Uri(samlOptions.DefaultNameIdentifierFormat)));
        }
    }
}
