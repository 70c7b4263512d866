// Stand-in for the Elvavex CMS framework: mails made from mail configs, written to a pickup folder.
using System.Globalization;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using Elvavex.Contents;
using Elvavex.Web.Config;

namespace Elvavex.Web.Config
{
    /// <summary>
    /// A mail sent when a form is posted or a state changes, stored per site under its UUID (its name,
    /// e.g. "order-confirmation"). Every text may hold
    /// "{Property}" (or "{Property:format}") placeholders filled from the posted model.
    /// </summary>
    public class MailConfig : Elvavex.Config.ConfigBase, Elvavex.Persistency.ISitePersistable
    {
        public string SiteName { get; set; }

        public string From { get; set; }

        /// <summary>Recipients, separated by "," or ";".</summary>
        public string To { get; set; }

        public string Cc { get; set; }

        public string Bcc { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public bool IsHtml { get; set; }
    }
}

namespace Elvavex.Web.Services
{
    /// <summary>
    /// Sends mails by writing them as .eml files to the pickup folder "MailPickup" of the data folder
    /// (there is no mail server here).
    /// </summary>
    public class MessageService
    {
        private const string DefaultFrom = "noreply@localhost";
        private static readonly Regex placeholder = new(@"\{(\w+)(?::([^}]*))?\}", RegexOptions.Compiled);

        public static string PickupFolder => Path.Combine(Environment.Current.DataFolder, "MailPickup");

        /// <summary>Makes the mail of the config with the placeholders filled from <paramref name="model"/> (then <paramref name="content"/>) and sends it.</summary>
        public async Task SendMessage(MailConfig mailConfig, object model, ContentBase content)
        {
            ArgumentNullException.ThrowIfNull(mailConfig);
            string fill(string text) => Format(text, model, content);

            using var message = new MailMessage
            {
                From = new MailAddress(string.IsNullOrWhiteSpace(fill(mailConfig.From)) ? DefaultFrom : fill(mailConfig.From).Trim()),
                Subject = fill(mailConfig.Subject) ?? "",
                Body = fill(mailConfig.Body) ?? "",
                IsBodyHtml = mailConfig.IsHtml,
                SubjectEncoding = Encoding.UTF8,
                BodyEncoding = Encoding.UTF8,
            };
            addAddresses(message.To, fill(mailConfig.To));
            addAddresses(message.CC, fill(mailConfig.Cc));
            addAddresses(message.Bcc, fill(mailConfig.Bcc));
            if (message.To.Count + message.CC.Count + message.Bcc.Count == 0)
                throw new InvalidOperationException($"Mail config '{mailConfig.UUID}' has no recipient.");

            Directory.CreateDirectory(PickupFolder);
            using var client = new SmtpClient
            {
                DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory,
                PickupDirectoryLocation = PickupFolder,
            };
            await client.SendMailAsync(message);
        }

        /// <summary>Sends the mail of every config.</summary>
        public async Task SendMessages(IEnumerable<MailConfig> mailConfigs, object model, ContentBase content)
        {
            foreach (var mailConfig in mailConfigs ?? [])
                await SendMessage(mailConfig, model, content);
        }

        /// <summary>The text with each "{Property[:format]}" replaced by that property of the model, else of the content; unknown ones stay.</summary>
        public static string Format(string text, object model, object content)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return placeholder.Replace(text, match =>
            {
                foreach (var source in new[] { model, content })
                {
                    var property = source?.GetType().GetProperty(match.Groups[1].Value);
                    if (property == null || property.GetIndexParameters().Length > 0) continue;
                    var value = property.GetValue(source);
                    if (value is IFormattable formattable && match.Groups[2].Success)
                        return formattable.ToString(match.Groups[2].Value, CultureInfo.CurrentCulture);
                    if (value is System.Collections.IEnumerable list and not string)
                        return string.Join(", ", list.Cast<object>());
                    return value?.ToString() ?? "";
                }
                return match.Value;
            });
        }

        private static void addAddresses(MailAddressCollection collection, string addresses)
        {
            if (string.IsNullOrWhiteSpace(addresses)) return;
            foreach (var address in addresses.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                collection.Add(new MailAddress(address));
        }
    }
}
