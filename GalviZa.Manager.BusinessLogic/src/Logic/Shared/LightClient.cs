/*
 * Holds a client's Id and Name, and treats two instances as equal when both strings match.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Shared;

public class LightClient : IEquatable<LightClient>
{
	public string Id { get; set; }
	public string Name { get; set; }

	public bool Equals(LightClient other)
	{
		return other != null && this.Id == other.Id && this.Name == other.Name;
	}
}
