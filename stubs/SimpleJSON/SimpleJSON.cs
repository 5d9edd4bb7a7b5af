// Stand-in for SimpleJSON: a small JSON node tree (objects, arrays, string values) that keeps what is added to it.
using System.Collections.Generic;

namespace SimpleJSON
{
    /// <summary>A JSON value.</summary>
    public abstract class JSONNode
    {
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
    }

    /// <summary>A JSON array.</summary>
    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public void Add(JSONNode item)
        {
            items.Add(item);
        }
    }
}
