// Part of the small working replacement of the Cloud.Public data framework (see README).
using System.Text.Json;

namespace Cloud.Public
{
    public static class JsonHelper
    {
        /// <summary>
        /// The members of a JSON object: text as string, null as null, anything else as its JSON text.
        /// No or empty text gives an empty DbObject.
        /// </summary>
        public static DbObject JsonToDbObject(string json)
        {
            DbObject obj = new DbObject();
            if (string.IsNullOrEmpty(json)) { return obj; }
            using JsonDocument document = JsonDocument.Parse(json);
            foreach (JsonProperty property in document.RootElement.EnumerateObject())
            {
                obj[property.Name] = property.Value.ValueKind switch
                {
                    JsonValueKind.String => property.Value.GetString(),
                    JsonValueKind.Null => null,
                    _ => property.Value.GetRawText()
                };
            }
            return obj;
        }
    }
}
