using NLog;

namespace BRIVABEX.Installer.Setup.Logging
{
    public class CmLogEventInfo : LogEventInfo
    {
        public string SessionId { get; set; }

        // Any object whose public properties are the custom fields, such as an anonymous object.
        public object Fields { get; set; }
    }
}
