// Stand-in for the Dash backend: what a handler answers, and how it is written (JSON with Newtonsoft, or bytes).
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DashServer
{
    public sealed class Reply
    {
        public const string JsonType = "application/json; charset=utf-8";

        public int Status { get; private set; }
        public JToken Json { get; private set; }
        public byte[] Bytes { get; private set; }
        public string ContentType { get; private set; }
        public string FileName { get; private set; }

        public static Reply Ok(JToken json) => new Reply { Status = 200, Json = json };

        public static Reply With(int status, JToken json) => new Reply { Status = status, Json = json };

        /// <summary>An error or message body: always a JSON object with <c>message</c>.</summary>
        public static Reply Message(int status, string message) =>
            new Reply { Status = status, Json = new JObject { ["message"] = message ?? string.Empty } };

        public static Reply File(byte[] bytes, string contentType, string fileName = null) =>
            new Reply { Status = 200, Bytes = bytes, ContentType = contentType, FileName = fileName };

        public static Reply Text(int status, string text, string contentType) =>
            new Reply { Status = status, Bytes = Encoding.UTF8.GetBytes(text), ContentType = contentType };

        public async Task WriteAsync(HttpContext context, string baseUrl)
        {
            context.Response.StatusCode = Status;
            if (Bytes != null)
            {
                context.Response.ContentType = ContentType;
                if (FileName != null)
                {
                    context.Response.Headers["Content-Disposition"] = $"attachment; filename=\"{FileName}\"";
                }

                await context.Response.Body.WriteAsync(Bytes, 0, Bytes.Length);
                return;
            }

            if (Json == null)
            {
                return;
            }

            context.Response.ContentType = JsonType;
            var copy = Json.DeepClone();
            ExpandLinks(copy, baseUrl);
            await context.Response.WriteAsync(JsonConvert.SerializeObject(copy, Formatting.None));
        }

        /// <summary>
        /// Links in the data file that start with <c>~/</c> point at this server: they become absolute,
        /// with the address the request came to (also inside HTML attributes such as <c>src="~/…"</c>).
        /// </summary>
        public static void ExpandLinks(JToken root, string baseUrl)
        {
            foreach (var value in (root is JContainer container ? container.DescendantsAndSelf() : new[] { root }).OfType<JValue>().Where(v => v.Type == JTokenType.String).ToList())
            {
                value.Value = ExpandLinks((string)value.Value, baseUrl);
            }
        }

        public static string ExpandLinks(string text, string baseUrl)
        {
            if (string.IsNullOrEmpty(text) || !text.Contains("~/"))
            {
                return text;
            }

            if (text.StartsWith("~/", StringComparison.Ordinal))
            {
                text = baseUrl + text.Substring(2);
            }

            return text.Replace("\"~/", "\"" + baseUrl).Replace("'~/", "'" + baseUrl);
        }
    }
}
