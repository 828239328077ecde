/*
 * Json.NET converter that reads a list of task keys, accepting plain strings or legacy objects
 * reduced to their TaskID Key; writing is disabled.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Utilities;

public class TaskModelConverter : JsonConverter
{
	public List<string> aotGenerator = new List<string>(new List<string>());

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new System.NotSupportedException("CustomCreationConverter should only be used while deserializing.");
	}

	public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
	{
		// If null, return
		if(reader.TokenType == JsonToken.Null)
		{
			return null;
		}

		List<string> configs = new List<string>();
		List<object> backupConfig = new List<object>();
		serializer.Populate(reader, backupConfig);
		foreach(var config in backupConfig)
		{
			// String entries pass through unchanged; any other entry must be an object whose
			// TaskID holds a Key.
			if(config is string)
			{
				configs.Add(config as string);
			}
			else
			{
				JToken taskID = (config as JObject)["TaskID"];
				string jstr = string.Format("{0}", taskID["Key"]);
				configs.Add(jstr);
			}
		}
		return configs;
	}

	public override bool CanConvert(System.Type objectType)
	{
		// Accepts every type, so it belongs only where a list of task keys is expected.
		return true;
	}

	public override bool CanWrite
	{
		get { return false; }
	}
}
