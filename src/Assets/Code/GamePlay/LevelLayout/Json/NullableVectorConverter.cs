/*
 * Converts Unity vectors, plain or nullable, to and from a JSON object of their components.
 * CanConvert unwraps a nullable type before matching Vector2, Vector3 or Vector4. ReadJson accepts
 * names in any case and ignores unknown names, and a missing component stays 0. WriteJson writes x
 * and y, adds z for anything but Vector2, and adds w only for Vector4.
 */
using System;
using UnityEngine;

namespace Newtonsoft.Json.Converters {
	// Reads and writes Unity vectors (and nullable ones) in level files as {"x":..,"y":..,"z":..,"w":..},
	// only their components.
	public class NullableVectorConverter : JsonConverter {
		public override bool CanConvert(Type objectType) {
			Type t = Nullable.GetUnderlyingType(objectType) ?? objectType;
			return t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			// A JSON null yields null, which a nullable vector field can hold.
			if (reader.TokenType == JsonToken.Null) {
				return null;
			}
			float x = 0, y = 0, z = 0, w = 0;
			while (reader.Read() && reader.TokenType != JsonToken.EndObject) {
				// Each Read lands on a property name, and ReadAsDouble then reads its value, with
				// a JSON null taken as 0. For example, {"X":1,"y":2} read as a Vector3 gives (1,
				// 2, 0).
				string name = ((string)reader.Value).ToLowerInvariant();
				float v = Convert.ToSingle(reader.ReadAsDouble() ?? 0);
				switch (name) {
					case "x": x = v; break;
					case "y": y = v; break;
					case "z": z = v; break;
					case "w": w = v; break;
				}
			}
			Type t = Nullable.GetUnderlyingType(objectType) ?? objectType;
			if (t == typeof(Vector2)) return new Vector2(x, y);
			if (t == typeof(Vector3)) return new Vector3(x, y, z);
			return new Vector4(x, y, z, w);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
			// Widens every vector to Vector4, so one write path serves all three types. A Vector2
			// or Vector3 gets 0 for the missing components.
			Vector4 v = value is Vector2 v2 ? new Vector4(v2.x, v2.y, 0, 0) : value is Vector3 v3 ? (Vector4)v3 : (Vector4)value;
			writer.WriteStartObject();
			writer.WritePropertyName("x"); writer.WriteValue(v.x);
			writer.WritePropertyName("y"); writer.WriteValue(v.y);
			if (!(value is Vector2)) {
				writer.WritePropertyName("z"); writer.WriteValue(v.z);
			}
			if (value is Vector4) {
				writer.WritePropertyName("w"); writer.WriteValue(v.w);
			}
			writer.WriteEndObject();
		}
	}
}
