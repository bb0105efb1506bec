/*
 * Checks the two forms Converter makes of a log event: a JSON object with facility, logger, level,
 * timestamp and message at the top and the custom data, session and exception under "fields", and
 * a text line with header, inline fields, output lines and exception. FailedInstall builds the
 * shared event with a really thrown exception; the other tests cover a plain NLog event, fields
 * that are no object, a clashing session field and output that is no array.
 */
using System;
using Newtonsoft.Json.Linq;
using NLog;
using Xunit;

namespace BRIVABEX.Installer.Setup.Logging.Tests
{
    public class ConverterTests
    {
        private static readonly string NL = Environment.NewLine;

        private static CmLogEventInfo FailedInstall(object fields)
        {
            Exception thrown;
            try
            {
                throw new InvalidOperationException("disk full");
            }
            catch (Exception e)
            {
                thrown = e;
            }
            return new CmLogEventInfo
            {
                Level = LogLevel.Info, LoggerName = "setup", Message = "Installed {0}", Parameters = new object[] { "app" },
                Exception = thrown, SessionId = "s1", Fields = fields
            };
        }

        [Fact]
        public void GetJsonHoldsEventFieldsSessionAndException()
        {
            var ev = FailedInstall(new { step = 3, user = "bob" });
            JObject json = new Converter().GetJson(ev, "installer");

            Assert.Equal("installer", (string) json["facility"]);
            Assert.Equal("setup", (string) json["logger"]);
            Assert.Equal("info", (string) json["level"]);
            // The timestamp is expected in the round-trip "o" format, not the culture-dependent
            // default used by the text form.
            Assert.Equal(ev.TimeStamp.ToString("o"), (string) json["timestamp"]);
            Assert.Equal("Installed app", (string) json["message"]);
            var fields = json["fields"];
            Assert.Equal(3, (int) fields["step"]);
            Assert.Equal("bob", (string) fields["user"]);
            Assert.Equal("s1", (string) fields["session"]);
            Assert.Equal("System.InvalidOperationException", (string) fields["exception_type"]);
            Assert.Equal("disk full", (string) fields["exception_message"]);
        }

        [Fact]
        public void GetStringPrintsHeaderInlineFieldsOutputAndException()
        {
            var ev = FailedInstall(new { step = 3, user = "bob", output = new[] { "line one", "", "line two" } });

            // Strings are quoted and numbers are not, the empty output entry is expected to
            // vanish, and a blank line comes between output and exception; StartsWith lets any
            // further exception text follow.
            Assert.StartsWith(ev.TimeStamp + " [INFO] setup> Installed app: step=3 user=\"bob\"" + NL
                + "line one" + NL + "line two" + NL + NL
                + "Exception: System.InvalidOperationException - disk full" + NL, new Converter().GetString(ev));
        }

        [Fact]
        public void PlainEventHasEmptyFieldsAndNoColon()
        {
            // A plain LogEventInfo has no Fields or SessionId, so the text line is expected to end
            // at the message with no colon.
            var ev = new LogEventInfo(LogLevel.Warn, "setup", "done");

            Assert.Empty((JObject) new Converter().GetJson(ev, "installer")["fields"]);
            Assert.Equal(ev.TimeStamp + " [WARN] setup> done" + NL, new Converter().GetString(ev));
        }

        [Fact]
        public void FieldsThatAreNoObjectBecomeWeirdArgument()
        {
            var ev = new CmLogEventInfo { Level = LogLevel.Info, Fields = new[] { 1, 2 } };

            // An array has no named properties, so its type name is expected under
            // "weird_argument" instead.
            Assert.Equal("System.Int32[]", (string) new Converter().GetJson(ev, "installer")["fields"]["weird_argument"]);
        }

        [Fact]
        public void EventSessionReplacesCustomSessionField()
        {
            var ev = new CmLogEventInfo { Level = LogLevel.Info, SessionId = "s1", Fields = new { session = "mine" } };

            // SessionId is expected to override a "session" entry in the custom fields.
            Assert.Equal("s1", (string) new Converter().GetJson(ev, "installer")["fields"]["session"]);
        }

        [Fact]
        public void OutputThatIsNoArrayStaysInline()
        {
            var ev = new CmLogEventInfo { Level = LogLevel.Info, Fields = new { output = "single line" } };

            // Only an array output is split into lines; a string stays in the inline list, quoted.
            Assert.EndsWith("> : output=\"single line\"" + NL, new Converter().GetString(ev));
        }
    }
}
