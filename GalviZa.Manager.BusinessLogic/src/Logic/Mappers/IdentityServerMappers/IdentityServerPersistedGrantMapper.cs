/*
 * Turns consent records into strings and back by passing each call to the injected IdentityServer
 * persisted-grant serializer. The class holds no state besides that serializer, and the
 * constructor rejects a null one.
 */
using System;
using GalviZa.Manager.BusinessLogic.Entities.Services;
using IdentityServer4.Stores.Serialization;

// ReSharper disable once CheckNamespace

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerMappers
{
    public class IdentityServerPersistedGrantMapper : IPersistedGrantMappers
    {
        private readonly IPersistentGrantSerializer serializer;

        public IdentityServerPersistedGrantMapper(IPersistentGrantSerializer serializer)
        {
            this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        /// <summary>
        /// The string is expected in the serializer's own format, such as the output of Serialize
        /// below.
        /// </summary>
        public Consent Deserialize(string data)
        {
            return this.serializer.Deserialize<Consent>(data);
        }

        public string Serialize(Consent consent)
        {
            return this.serializer.Serialize(consent);
        }
    }
}
