// Stand-in for SimpleJSON: a small JSON node tree (objects, arrays, string values), written out with System.Text.Json.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    /// <summary>A JSON value; ToString gives its JSON text.</summary>
    public abstract class JSONNode
    {
        internal abstract void WriteTo(Utf8JsonWriter writer);

        public override string ToString()
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    WriteTo(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONData(value);
        }
    }

    /// <summary>A JSON string value.</summary>
    public class JSONData : JSONNode
    {
        readonly string value;

        public JSONData(string value)
        {
            this.value = value;
        }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            if (value == null) writer.WriteNullValue();
            else writer.WriteStringValue(value);
        }
    }

    /// <summary>A JSON object: its members in the order they were added; adding a key again replaces it.</summary>
    public class JSONClass : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> members = new List<KeyValuePair<string, JSONNode>>();

        public void Add(string key, JSONNode item)
        {
            int i = members.FindIndex(m => m.Key == key);
            var member = new KeyValuePair<string, JSONNode>(key, item);
            if (i >= 0) members[i] = member;
            else members.Add(member);
        }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (var m in members)
            {
                writer.WritePropertyName(m.Key);
                if (m.Value == null) writer.WriteNullValue();
                else m.Value.WriteTo(writer);
            }
            writer.WriteEndObject();
        }
    }

    /// <summary>A JSON array.</summary>
    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public void Add(JSONNode item)
        {
            items.Add(item);
        }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JSONNode item in items)
            {
                if (item == null) writer.WriteNullValue();
                else item.WriteTo(writer);
            }
            writer.WriteEndArray();
        }
    }
}
