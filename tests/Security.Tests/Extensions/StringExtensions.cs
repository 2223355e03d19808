/*
 * Rewrites JSON text by deserializing it into TObject and serializing it back with shared options,
 * yielding compact output.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalviZa.Manager.Tests.Unit.Extensions;

public static class StringExtensions
{
	/// <summary>
	/// Null-valued properties stay in the output because these options never ignore them.
	/// </summary>
	private static readonly JsonSerializerOptions Options = new()
	{
		DefaultIgnoreCondition = JsonIgnoreCondition.Never
	};

	public static string MinifyJson<TObject>(this string json) =>
		JsonSerializer.Serialize(JsonSerializer.Deserialize<TObject>(json, Options), Options);
}
