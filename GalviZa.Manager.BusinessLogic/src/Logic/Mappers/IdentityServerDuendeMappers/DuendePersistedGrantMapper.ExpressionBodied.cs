using GalviZa.Manager.BusinessLogic.Entities.Services;

namespace GalviZa.Manager.BusinessLogic.Logic.Mappers.IdentityServerDuendeMappers;

using System;
using global::Duende.IdentityServer.Stores.Serialization;

/// <summary>
/// Converts stored consent to and from its saved text form through Duende's persisted grant
/// serializer.
/// </summary>
public class DuendePersistedGrantMapper : IPersistedGrantMappers
{
    /// <summary>
    /// Set once in the constructor and never null, because a null serializer is rejected there.
    /// </summary>
    private readonly IPersistentGrantSerializer serializer;

    /// <summary>
    /// Initializes a new instance of the <see cref="DuendePersistedGrantMapper"/> class.
    /// </summary>
    /// <param name="serializer">The serializer.</param>
    /// <exception cref="ArgumentNullException">serializer</exception>
    public DuendePersistedGrantMapper(IPersistentGrantSerializer serializer) => this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));

    /// <summary>
    /// Deserializes the specified data.
    /// </summary>
    /// <param name="data">The data.</param>
    /// <returns></returns>
    public Consent Deserialize(string data) => this.serializer.Deserialize<Consent>(data);

    /// <summary>
    /// Serializes the specified consent.
    /// </summary>
    /// <param name="consent">The consent.</param>
    /// <returns></returns>
    public string Serialize(Consent consent) => this.serializer.Serialize(consent);
}
