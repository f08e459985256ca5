/*
 * Serializes with Json.NET into a SendGrid v3 mail/send body, where the JsonProperty names supply
 * the lowercase keys the API reads. Personalizations carry the recipients, and content holds type
 * and value pairs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ExpressDriver.DataModels
{
    /// <summary>
    /// A SendGrid v3 mail/send request, as ExpressContactusActivity builds it.
    /// </summary>
    public class SendGridEmailModel
    {
        [JsonProperty("personalizations")]
        public List<SendGridToEmailModel> Personalizations { get; set; }

        [JsonProperty("from")]
        public SendGridEmailAddressModel From { get; set; }

        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("content")]
        public List<SendGridEmailBodyModel> Content { get; set; }
    }

    /// <summary>
    /// To starts as an empty list, so recipients can be added without creating it first.
    /// </summary>
    public class SendGridToEmailModel
    {
        [JsonProperty("to")]
        public List<SendGridEmailAddressModel> To { get; set; } = new List<SendGridEmailAddressModel>();
    }

    public class SendGridEmailAddressModel
    {
        /// <summary>
        /// This is the only constructor, so each address is made from its email.
        /// </summary>
        public SendGridEmailAddressModel(string email)
        {
            Email = email;
        }

        [JsonProperty("email")]
        public string Email { get; set; }
    }

    public class SendGridEmailBodyModel
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
