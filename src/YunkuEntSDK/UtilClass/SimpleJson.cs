/*
 * Parses JSON with JavaScriptSerializer, then rewraps each nested dictionary as a JsonObject, so a
 * nested object read out as a value gives its JSON text back from ToString. The Try helpers read
 * one key: a null dictionary, a missing key or a null value all come back as the empty string,
 * which TryStringValue returns as it is and TryIntValue replaces with the caller's default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace YunkuEntSDK.UtilClass
{
    // JSON as the add-in reads it: objects are dictionaries whose ToString() gives their JSON back.
    public static class SimpleJson
    {
        private class JsonObject : Dictionary<string, object>
        {
            public override string ToString()
            {
                return new JavaScriptSerializer().Serialize(this);
            }
        }

        public static object DeserializeObject(string json)
        {
            return Wrap(new JavaScriptSerializer().DeserializeObject(json));
        }

        /// <summary>
        /// Recurses through dictionaries and object[] arrays and returns anything else unchanged,
        /// e.g. {"a":[{"b":1}]} becomes a JsonObject whose "a" is an object[] holding a JsonObject
        /// with "b" = 1.
        /// </summary>
        private static object Wrap(object value)
        {
            var dictionary = value as IDictionary<string, object>;
            if (dictionary != null)
            {
                var jsonObject = new JsonObject();
                foreach (var pair in dictionary)
                {
                    jsonObject[pair.Key] = Wrap(pair.Value);
                }
                return jsonObject;
            }
            var array = value as object[];
            return array != null ? array.Select(Wrap).ToArray() : value;
        }

        public static object TryObjectValue(IDictionary<string, object> json, string key)
        {
            object value;
            return json != null && json.TryGetValue(key, out value) && value != null ? value : "";
        }

        public static string TryStringValue(IDictionary<string, object> json, string key)
        {
            return TryObjectValue(json, key).ToString();
        }

        public static int TryIntValue(IDictionary<string, object> json, string key, int defaultValue)
        {
            object value = TryObjectValue(json, key);
            // A value stored as "" also gives defaultValue; "12" gives 12, while a non-numeric
            // string such as "x" makes Convert.ToInt32 throw FormatException.
            return value.Equals("") ? defaultValue : Convert.ToInt32(value);
        }
    }
}
