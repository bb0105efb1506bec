/*
 * Turns an NLog event into either a JSON object or a plain-text record. Both forms draw custom
 * fields from BuildFields, which serializes the Fields of a CmLogEventInfo event and gives an
 * empty object for any other event. GetJson puts those fields under a nested "fields" key next to
 * the top-level metadata. GetString prints them inline as key=value pairs. AddField writes each
 * key so that the last write wins.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using NLog;

namespace BRIVABEX.Installer.Setup.Logging
{
    public class Converter
    {
        public JObject GetJson(LogEventInfo logEventInfo, string facility)
        {
            // This is null for a plain LogEventInfo, and BuildFields and the session step both
            // accept that null.
            CmLogEventInfo cmLogEvent = logEventInfo as CmLogEventInfo;

            string message = logEventInfo.FormattedMessage;

            var messageJson = new JObject();
            AddField(messageJson, "facility", facility);
            AddField(messageJson, "logger", logEventInfo.LoggerName);
            // For example, NLog's Info level becomes "info".
            AddField(messageJson, "level", logEventInfo.Level.ToString().ToLower());
            // The "o" round-trip format gives an ISO 8601 timestamp with its offset.
            AddField(messageJson, "timestamp", logEventInfo.TimeStamp.ToString("o"));
            AddField(messageJson, "message", message);

            var fieldsJson = BuildFields(cmLogEvent);
            // Added after BuildFields, so the event's session replaces a custom field of that name.
            if (cmLogEvent != null) AddField(fieldsJson, "session", cmLogEvent.SessionId);

            // These keys are added after the custom fields and session, so they replace custom
            // fields with the same names.
            if (logEventInfo.Exception != null)
            {
                AddField(fieldsJson, "exception_type", logEventInfo.Exception.GetType().ToString());
                AddField(fieldsJson, "exception_message", logEventInfo.Exception.Message);
                AddField(fieldsJson, "exception_stacktrace", logEventInfo.Exception.StackTrace);
            }
            // The "fields" key is always present, even as an empty object when the event has no
            // fields and no exception.
            AddField(messageJson, "fields", fieldsJson);

            return messageJson;
        }

        /// <summary>
        /// Builds a header of the form "timestamp [INFO] logger&gt; message", then the inline
        /// fields, an optional output block and an optional exception block. The timestamp uses the
        /// default DateTime text, so its format follows the current culture.
        /// </summary>
        public string GetString(LogEventInfo logEventInfo)
        {
            var formatted = new StringBuilder();
            formatted.Append(logEventInfo.TimeStamp);
            formatted.AppendFormat(" [{0}] ", logEventInfo.Level.ToString().ToUpper());
            formatted.Append(logEventInfo.LoggerName);
            formatted.Append("> ");
            formatted.Append(logEventInfo.FormattedMessage);

            JObject fields = BuildFields(logEventInfo as CmLogEventInfo);
            // The colon is added whenever any field exists, even when the only field is an
            // "output" array that is not printed inline.
            if (fields.Count > 0) formatted.Append(":");

            JArray output = null;
            // Inline values are compact JSON, so a string field name with value x prints as
            // name="x".
            foreach (var f in fields)
            {
                // An "output" array is pulled out of the inline key=value list and printed one
                // element per line below the header; any other "output" stays inline.
                if (f.Key == "output" && f.Value is JArray)
                {
                    output = f.Value as JArray;
                }
                else formatted.AppendFormat(" {0}={1}", f.Key, f.Value.ToString(Newtonsoft.Json.Formatting.None, null));
            }

            if (output != null && output.Count > 0)
            {
                formatted.AppendLine();
                foreach (var line in output)
                {
                    // For a string element this gives the raw text without quotes, and null or
                    // empty elements are skipped.
                    string s = line.ToString();
                    if(!String.IsNullOrEmpty(s))
                    {
                        formatted.AppendLine(s);
                    }
                }
            }
            if (logEventInfo.Exception != null)
            {
                formatted.AppendLine();
                formatted.AppendFormat("Exception: {0} - {1}", logEventInfo.Exception.GetType().ToString(), logEventInfo.Exception.Message);
                formatted.AppendLine();
                formatted.AppendLine(logEventInfo.Exception.StackTrace);
            }
            // Ends every record with a line break, which leaves a blank line after an output or
            // exception block.
            formatted.AppendLine();
            return formatted.ToString();
        }
        private static JObject BuildFields(CmLogEventInfo eventInfo)
        {
            if (eventInfo == null || eventInfo.Fields == null) return new JObject();
            try
            {
                // Throws ArgumentException when Fields serializes to something other than an
                // object, such as an array or a primitive.
                return JObject.FromObject(eventInfo.Fields);
            }
            catch (ArgumentException)
            {
                // The fallback keeps the Fields text under a single key instead of losing the
                // event.
                return new JObject
                {
                    {"weird_argument", eventInfo.Fields.ToString()}
                };
            }
        }

        private static void AddField(JObject fields, string name, object value)
        {
            // A null value is stored as a JSON null, so the key is always present; a later value
            // replaces the one already under that name.
            fields[name] = value == null ? null : JToken.FromObject(value);
        }
    }
}
