// Stand-in for SendGrid's v3 mail/send endpoint, on 127.0.0.1: it checks the request as SendGrid
// does (a bearer key, recipients, sender, subject and non-empty content) and the account's mail
// credits (100 a day, as on the free plan), records the mail in the device log and answers 202, or
// refuses with SendGrid's error shape.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public class SendGridServer : LocalServer
    {
        private readonly Device device;
        public SendGridServer(Device device) { this.device = device; }

        public string MailUrl => BaseUrl + "v3/mail/send";

        /// <summary>Mails the account may still send today.</summary>
        public int Credits { get; set; } = 100;

        protected override (int, string) Handle(HttpListenerRequest request, string body)
        {
            if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/v3/mail/send") return (404, Error("Not found", null));
            var auth = request.Headers["Authorization"];
            // Any non-empty bearer value passes in this stub, whereas SendGrid answers 401 for a
            // key it does not know.
            if (auth == null || !auth.StartsWith("Bearer ") || auth.Length <= 7) return (401, Error("Permission denied, wrong credentials", null));
            JObject mail;
            try { mail = JObject.Parse(body); }
            catch (JsonException) { return (400, Error("Bad Request", null)); }

            var to = (mail["personalizations"] as JArray)?.SelectMany(p => (p["to"] as JArray) ?? new JArray()).Select(t => (string)t["email"]).ToList();
            if (to == null || to.Count == 0) return (400, Error("The personalizations field is required and must have at least one personalization.", "personalizations"));
            if (to.Any(e => !IsEmail(e))) return (400, Error("Does not contain a valid address.", "personalizations.0.to"));
            if (!IsEmail((string)mail["from"]?["email"])) return (400, Error("The from email does not contain a valid address.", "from.email"));
            if (string.IsNullOrEmpty((string)mail["subject"])) return (400, Error("The subject is required. You can get around this requirement if you use a template with a subject defined or if every personalization has a subject defined.", "subject"));
            var content = (mail["content"] as JArray)?.FirstOrDefault();
            if (content == null || string.IsNullOrEmpty((string)content["type"])) return (400, Error("Unless a valid template_id is provided, the content parameter is required.", "content"));
            if (string.IsNullOrEmpty((string)content["value"])) return (400, Error("The content value must be a string at least one character in length.", "content.0.value"));

            if (Credits <= 0) return (401, Error("Maximum credits exceeded", null));
            Credits--;
            device.Log("I/SendGrid: mail from " + mail["from"]["email"] + " to " + string.Join(", ", to) + ": " + mail["subject"] + " | " + ((string)content["value"]).Replace("\n", " / "));
            return (202, "");
        }

        private static bool IsEmail(string text) => text != null && Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private static string Error(string message, string field) =>
            new JObject { ["errors"] = new JArray { new JObject { ["message"] = message, ["field"] = field, ["help"] = null } } }.ToString(Formatting.None);
    }
}
