/*
 * Pairs a LightClient with a LightExtendedClient. Two pairs are equal only when both parts compare
 * equal through their own Equals methods.
 */
using System;

namespace GalviZa.Manager.BusinessLogic.Logic.Shared;

public class LightClientJoin : IEquatable<LightClientJoin>
{
	public LightClient LightClient { get; set; }
	public LightExtendedClient LightExtendedClient { get; set; }

	public bool Equals(LightClientJoin other)
	{
		return other != null 
			&& this.LightClient.Equals(other.LightClient) 
			&& this.LightExtendedClient.Equals(other.LightExtendedClient);
	}
}
