/*
 * Holds the plug-in's identifier, display name and version as constants.
 */
#nullable enable
namespace AF_TaxTerminal;

internal static class PluginInfo
{
    internal const string PLUGIN_GUID = "AF_TaxTerminal";
    internal const string PLUGIN_NAME = "AF_TaxTerminal";
    internal const string PLUGIN_VERSION = "1.0.0";
}
