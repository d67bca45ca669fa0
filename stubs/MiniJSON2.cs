// Stand-in for MiniJSON2's JSON object, parsing through System.Text.Json: serialized (get/set),
// fields, the indexer, ToInt, ToString(key) ("" for a missing key), ToArray<T> (empty when missing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;

namespace MiniJSON2
{
	public class JSON
	{
		public Dictionary<string, object> fields = new Dictionary<string, object>();

		public string serialized
		{
			get { return JsonSerializer.Serialize(fields); }
			set
			{
				fields = new Dictionary<string, object>();
				using (JsonDocument doc = JsonDocument.Parse(value))
				{
					foreach (JsonProperty p in doc.RootElement.EnumerateObject())
					{
						fields[p.Name] = Read(p.Value);
					}
				}
			}
		}

		static object Read(JsonElement e)
		{
			long l;
			switch (e.ValueKind)
			{
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number: return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Array: return e.EnumerateArray().Select(Read).ToList();
				case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Read(p.Value));
				default: return null;
			}
		}

		public object this[string key]
		{
			get
			{
				object value;
				fields.TryGetValue(key, out value);
				return value;
			}
			set { fields[key] = value; }
		}

		public int ToInt(string key)
		{
			object value = this[key];
			return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		public string ToString(string key)
		{
			object value = this[key];
			return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public T[] ToArray<T>(string key)
		{
			IEnumerable list = this[key] as IEnumerable;
			if (list == null || list is string)
			{
				return new T[0];
			}
			return list.Cast<object>().Select(o => (T)Convert.ChangeType(o, typeof(T), CultureInfo.InvariantCulture)).ToArray();
		}
	}
}
