// The XML helpers and SAML constants of this older generation are the ones of Cydetra.Saml
// (the fuller copy): its callers are pointed there.
global using SamlConstants = Cydetra.Saml.SamlConstants;
global using XmlExtensions = Cydetra.Saml.Extensions.XmlExtensions;
global using static Cydetra.Saml.Extensions.XmlExtensions;
