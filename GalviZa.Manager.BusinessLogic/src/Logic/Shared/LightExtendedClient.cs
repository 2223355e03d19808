/*
 * Holds an extended client's Id, NormId and NormName, and treats two instances as equal only when
 * all three strings match ordinally.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Shared;
public class LightExtendedClient : IEquatable<LightExtendedClient>
{
	public string Id { get; set; }
	public string NormId { get; set; }
	public string NormName { get; set; }

	public bool Equals(LightExtendedClient other)
	{
		return other != null && this.Id == other.Id && this.NormId == other.NormId && this.NormName == other.NormName;
	}
}
