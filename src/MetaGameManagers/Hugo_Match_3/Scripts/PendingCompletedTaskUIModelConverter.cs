/*
 * Reads a JSON array of pending completed-task entries into a plain list of task key strings. Each
 * element may be a string, kept as is, or an object whose Key.TaskID.Key holds the key. Writing
 * throws, and CanWrite false makes Json.NET serialize the property with its default handling, as a
 * list of strings.
 */
using System;
using Quavinix;
using Quavinix.DecoratorMetaGame;
using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Utilities;

public class PendingCompletedTaskUIModelConverter : JsonConverter
{
	public List<string> aotGenerator = new List<string> (new List<string> ()); // to get JsonSerializer pre-compiled for iOS AOT

	public PendingCompletedTaskUIModelConverter () { }

	public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer) {
		throw new NotSupportedException ("CustomCreationConverter should only be used while deserializing.");
	}

	/// <summary>
	/// Example: ["a", {"Key":{"TaskID":{"Key":"b"}}}] becomes ["a","b"]. A JSON null returns null.
	/// Object elements must carry Key.TaskID, and an element that is neither a string nor an object
	/// fails the JObject cast.
	/// </summary>
	public override object ReadJson (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) 
	{
		if (reader.TokenType == JsonToken.Null)
			return null;

		List<string> converted = new List<string> ();
		var list = new List<object> ();
		serializer.Populate (reader, list);

		foreach( object dictionaryItem in list )
		{
			if (dictionaryItem is string) {
				converted.Add ( dictionaryItem as string );
			} else {
				JToken keyToken = ((JObject)dictionaryItem) ["Key"];
				JToken taskIdToken = keyToken ["TaskID"];
				string keyString = string.Format("{0}",taskIdToken ["Key"]);
				converted.Add ( keyString );
			}
		}

		return converted;
	}

	/// <summary>
	/// Returns true for every type, so this converter must only be attached to the list properties
	/// it is written for.
	/// </summary>
	public override bool CanConvert (Type objectType) {
		return true;
	}

	public override bool CanWrite {
		get {
			return false;
		}
	}
}
