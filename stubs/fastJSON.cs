// Stand-in for the fastJSON library: hands on to System.Text.Json.
using System.Text.Json;

namespace fastJSON;

public static class JSON
{
	public static string ToJSON(object obj) => JsonSerializer.Serialize(obj);
	public static T ToObject<T>(string json) => JsonSerializer.Deserialize<T>(json);
}
