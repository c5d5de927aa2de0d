using Settings = System.Configuration.ConfigurationManager;

namespace RenmeLin.vpn
{
    /// <summary>
    /// Names of the adapter tools and their commands. The four program names come from the
    /// program's App.config; the interface name, statuses and enable arguments are fixed.
    /// </summary>
    public static class ConfigurationManager
    {
        public static readonly string tbCliCommand = Settings.AppSettings["tbCliCommand"];
        public static readonly string tbGuiCliCommand = Settings.AppSettings["tbGuiCliCommand"];
        public static readonly string ncpa = Settings.AppSettings["ncpa"];
        public static readonly string ncpaWow64 = Settings.AppSettings["ncpaWow64"];

        public const string INTERFACE_NAME = "RenmeLinTap";
        public const string INTERFACE_STATUS_UNPLUGGED = "Unplugged";
        public const string INTERFACE_STATUS_DISABLED = "Disabled";

        public const string ENABLE_COMMAND_TUN = "enable RenmeLinTap-tun";
        public const string ENABLE_COMMAND_TAP = "enable RenmeLinTap-tap";
        public const string ENABLE_COMMAND_TAP_NEW = "enable RenmeLinTap-tapnew";
    }
}
