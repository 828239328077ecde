/*
 * Json.NET converter that reads a completed-task dictionary from either the current object form or
 * a legacy array of task records. Legacy records are collapsed into task key to completed-subtask
 * count. Each record's stars and high score are passed to the save migration manager, so the 0.5
 * migration can turn them into board completions. Writing is disabled.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Utilities;
using Quavinix;

public class TaskCompleteModelConverter : JsonConverter
{
	public Dictionary<string, int> aotGenerator = new Dictionary<string, int>(new Dictionary<string, int>());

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

		Dictionary<string, int> completedTasks = new Dictionary<string, int>();

		// If Array
		if(reader.TokenType == JsonToken.StartArray)
		{
			List<object> backupTC = new List<object>();
			serializer.Populate(reader, backupTC);

			// find each task
			foreach(var tc in backupTC)
			{
				JObject jObj = tc as JObject;
				JToken taskID = jObj["TaskID"];
				JToken subTaskID = jObj["SubTaskID"];
				JToken highScore = jObj["HighScore"];
				JToken stars = jObj["Stars"];
				// The score key is 'task.subtask', built from the two Key fields, which matches
				// the keys the migration looks up.
				string jstr = string.Format("{0}.{1}", taskID["Key"], subTaskID["Key"]);

				// Stores SubTask plus one, so a record for subtask 2 means 3 completed. A later
				// record for the same task overwrites an earlier one.
				completedTasks[(string)taskID["Key"]] = (int)subTaskID["SubTask"] + 1;

				// Adding scores through scoring system
				BaseManager<HugoSaveDataMigrationManager>.Instance.MigrateScore(jstr, stars.ToObject<int>(), highScore.ToObject<int>());
			}
		}
		// if it is a dictionary, its the new format.
		else
		{
			// The current form is a JSON object mapping task key to count.
			serializer.Populate(reader, completedTasks);
		}

		// return the dictionary
		return completedTasks;
	}

	public override bool CanConvert(System.Type objectType)
	{
		return true;
	}

	public override bool CanWrite
	{
		// False keeps the serializer from calling WriteJson, which throws.
		get { return false; }
	}
}
