/*
 * Builds a SAML 2.0 Assertion XElement by hand from a Saml2Assertion, with one ToXml overload per
 * part. The assertion overload calls the subject, conditions, attribute-statement and
 * authentication-statement overloads and appends their elements in that fixed order. All
 * timestamps go through ToSaml2DateTimeString, so they are UTC with whole seconds. Optional values
 * use AddAttributeIfNotNull, so a null value leaves the attribute out. A missing subject,
 * attribute statement or authentication statement throws SamlXmlParsingException.
 */
using System;
using System.Linq;
using IdentityServer4.Saml.Exceptions;
using Microsoft.IdentityModel.Tokens.Saml2;

namespace IdentityServer4.Saml.Extensions
{
    public static class Saml2AssertionExtensions
    {
        /// <summary>
        /// Child order in the output is the order of the Add calls below: Issuer, Subject,
        /// Conditions, AttributeStatement, AuthnStatement. Reordering the calls reorders the
        /// document.
        /// </summary>
        public static System.Xml.Linq.XElement ToXml(this Saml2Assertion assertion)
        {
            // IssueInstant is converted to UTC and truncated, e.g. 08:15:30.750 UTC is written as
            // ...T08:15:30Z.
            var result = new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "Assertion",
                new System.Xml.Linq.XAttribute("ID", assertion.Id.Value),
                new System.Xml.Linq.XAttribute("Version", assertion.Version),
                new System.Xml.Linq.XAttribute("IssueInstant", assertion.IssueInstant.ToUniversalTime().ToSaml2DateTimeString())
            );
            
            result.Add(new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "Issuer", 
                assertion.Issuer.Value)
            );

            // This check runs after Issuer is added, but the partly built element is discarded
            // when it throws.
            if (assertion.Subject == null)
            {
                throw new SamlXmlParsingException("Missing Subject");
            }
            result.Add(assertion.Subject.ToXml());
            
            // Conditions are optional; when null, no Conditions element is written.
            if (assertion.Conditions != null)
            {
                result.Add(assertion.Conditions.ToXml());
            }

            // SingleOrDefault throws InvalidOperationException if there is more than one attribute
            // statement. If there is none, the pattern fails and SamlXmlParsingException is
            // thrown.
            if (!(assertion.Statements.SingleOrDefault(x => x is Saml2AttributeStatement) is Saml2AttributeStatement attributeStatement))
            {
                throw new SamlXmlParsingException("Missing SAML Attribute Statement");
            }
            result.Add(attributeStatement.ToXml());

            // Same rule as the attribute statement: exactly one authentication statement must be
            // present.
            if (!(assertion.Statements.SingleOrDefault(x => x is Saml2AuthenticationStatement) is Saml2AuthenticationStatement authenticationStatement))
            {
                throw new SamlXmlParsingException("Missing SAML Authentication Statement");
            }
            result.Add(authenticationStatement.ToXml());
            
            return result;
        }

        /// <summary>
        /// The NameID Format goes through the XAttribute constructor, which throws on a null value,
        /// so Format is required here, unlike the attributes added through AddAttributeIfNotNull.
        /// </summary>
        public static System.Xml.Linq.XElement ToXml(this Saml2Subject subject)
        {
            var result = new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "Subject");
            
            result.Add(new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "NameID", 
                new System.Xml.Linq.XAttribute("Format", subject.NameId.Format),
                subject.NameId.Value)
            );

            // Each confirmation gets its own SubjectConfirmation element. Its
            // SubjectConfirmationData child is always added, even when all four of its attributes
            // are left out.
            foreach (var subjectConfirmation in subject.SubjectConfirmations.ToList())
            {
                var subjectConfirmationElement = new System.Xml.Linq.XElement(
                    SamlConstants.NameSpaces.Assertion + "SubjectConfirmation",
                    new System.Xml.Linq.XAttribute("Method", subjectConfirmation.Method.OriginalString)
                );

                var subjectConfirmationData = new System.Xml.Linq.XElement(
                    SamlConstants.NameSpaces.Assertion + "SubjectConfirmationData");

                // The ?. operators turn a missing timestamp, InResponseTo or Recipient into null,
                // so that attribute is skipped.
                subjectConfirmationData.AddAttributeIfNotNull("NotBefore",
                    subjectConfirmation.SubjectConfirmationData.NotBefore?.ToUniversalTime().ToSaml2DateTimeString());
                subjectConfirmationData.AddAttributeIfNotNull("NotOnOrAfter",
                    subjectConfirmation.SubjectConfirmationData.NotOnOrAfter?.ToUniversalTime().ToSaml2DateTimeString());

                subjectConfirmationData.AddAttributeIfNotNull("InResponseTo",
                    subjectConfirmation.SubjectConfirmationData.InResponseTo?.Value);
                subjectConfirmationData.AddAttributeIfNotNull("Recipient",
                    subjectConfirmation.SubjectConfirmationData.Recipient?.OriginalString);

                subjectConfirmationElement.Add(subjectConfirmationData);

                result.Add(subjectConfirmationElement);
            }

            return result;
        }

        /// <summary>
        /// The two validity attributes are optional. Each AudienceRestriction becomes one element
        /// with one Audience child per audience, so an empty audience list gives an empty
        /// AudienceRestriction.
        /// </summary>
        public static System.Xml.Linq.XElement ToXml(this Saml2Conditions conditions)
        {
            var result = new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "Conditions");
            result.AddAttributeIfNotNull("NotBefore", conditions.NotBefore?.ToUniversalTime().ToSaml2DateTimeString());
            result.AddAttributeIfNotNull("NotOnOrAfter", conditions.NotOnOrAfter?.ToUniversalTime().ToSaml2DateTimeString());
            foreach (var audienceRestriction in conditions.AudienceRestrictions)
            {
                result.Add(new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "AudienceRestriction",
                    audienceRestriction.Audiences.Select(audience => 
                        new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "Audience",audience))));
            }
            return result;
        }
        
        public static System.Xml.Linq.XElement ToXml(this Saml2AttributeStatement attributeStatement)
        {
            var result = new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "AttributeStatement");

            foreach (var samlAttribute in attributeStatement.Attributes)
            {
                // Name is required, NameFormat is optional, and each value becomes an
                // AttributeValue child in its original order. An attribute with no values still
                // appears, with no children.
                var attribute = new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "Attribute",
                    new System.Xml.Linq.XAttribute("Name", samlAttribute.Name));
                attribute.AddAttributeIfNotNull("NameFormat", samlAttribute.NameFormat);
                foreach (var value in samlAttribute.Values)
                {
                    attribute.Add(new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "AttributeValue", value));
                }
                result.Add(attribute);
            }
            
            return result;
        }

        public static System.Xml.Linq.XElement ToXml(this Saml2AuthenticationStatement authenticationStatement)
        {
            var result = new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "AuthnStatement");

            // The formatted AuthnInstant string is never null, so this attribute is always
            // written; SessionIndex is left out when null.
            result.AddAttributeIfNotNull("AuthnInstant", authenticationStatement.AuthenticationInstant.ToSaml2DateTimeString());
            result.AddAttributeIfNotNull("SessionIndex", authenticationStatement.SessionIndex);

            // AuthnContext always holds exactly one AuthnContextClassRef, taken from the class
            // reference URI's original string.
            result.Add(new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "AuthnContext", 
                new System.Xml.Linq.XElement(SamlConstants.NameSpaces.Assertion + "AuthnContextClassRef",
                    authenticationStatement.AuthenticationContext.ClassReference.OriginalString)));

            return result;
        }
    }
}
