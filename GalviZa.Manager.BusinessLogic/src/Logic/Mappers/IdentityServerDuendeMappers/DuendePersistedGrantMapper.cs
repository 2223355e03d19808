/*
 * Turns consent records into strings and back through an injected Duende persisted-grant
 * serializer, with the generic type fixed to Consent.
 */
namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers
{
    using System;
    using global::Duende.IdentityServer.Stores.Serialization;
    using Entities.Services;

    public class DuendePersistedGrantMapper : IPersistedGrantMappers
    {
        private readonly IPersistentGrantSerializer serializer;

        public DuendePersistedGrantMapper(IPersistentGrantSerializer serializer)
        {
            // A null serializer fails at construction instead of at the first Serialize or
            // Deserialize call.
            this.serializer = serializer ?? throw new ArgumentNullException("serializer");
        }

        public Consent Deserialize(string data)
        {
            return this.serializer.Deserialize<Consent>(data);
        }

        public string Serialize(Consent consent)
        {
            return this.serializer.Serialize<Consent>(consent);
        }
    }
}
