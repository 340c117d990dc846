// Stand-in for the cloud service's helpdesk, kept by the quote core for this process (the service can't be had
// here): 001's error report opens an issue (user config code 6 with the report's "desc"), a
// comment (code 6, "s":"comment", named by the issue id) adds to it, and QueryCloud "srch" lists
// the issues, "get" one. Report and comment texts arrive Base64 encoded, as the client sends them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace GarviRex
{
    internal static class Helpdesk
    {
        private static readonly List<JsonObject> issues = new List<JsonObject>();
        private static int seq;

        private static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

        private static string Decode(string base64)
        {
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(base64 ?? "")); }
            catch (FormatException) { return base64 ?? ""; }
        }

        /// <summary>A report (name = its title) or a comment on the issue named.</summary>
        public static void Post(string name, string data)
        {
            JsonObject request;
            try { request = JsonNode.Parse(data) as JsonObject; } catch (System.Text.Json.JsonException) { request = null; }
            if (request == null) return;
            lock (issues)
            {
                if ((string)request["s"] == "comment")
                {
                    JsonObject issue = issues.FirstOrDefault(i => (string)i["_id"] == name);
                    if (issue == null) return;
                    JsonArray comments = JsonNode.Parse((string)issue["comments"]).AsArray();
                    comments.Add(new JsonObject { ["comment"] = Decode((string)request["desc"]), ["timestamp"] = Now() });
                    issue["comments"] = comments.ToJsonString();
                }
                else
                {
                    issues.Insert(0, new JsonObject { ["_id"] = (++seq).ToString(), ["created_at"] = Now(), ["title"] = name, ["desc"] = Decode((string)request["desc"]), ["comments"] = "[]" });
                }
            }
        }

        /// <summary>The answer to {"c":"helpdesk","s":"srch"} (all issues) or {"s":"get","id":..} (one); null for other queries.</summary>
        public static string Answer(string query)
        {
            JsonObject request;
            try { request = JsonNode.Parse(query) as JsonObject; } catch (System.Text.Json.JsonException) { request = null; }
            if (request == null || (string)request["c"] != "helpdesk") return null;
            lock (issues)
            {
                if ((string)request["s"] == "get")
                {
                    JsonObject issue = issues.FirstOrDefault(i => (string)i["_id"] == (string)request["id"]);
                    return new JsonObject { ["data"] = issue?.DeepClone() }.ToJsonString();
                }
                return new JsonObject { ["data"] = new JsonArray(issues.Select(i => (JsonNode)i.DeepClone()).ToArray()) }.ToJsonString();
            }
        }
    }
}
