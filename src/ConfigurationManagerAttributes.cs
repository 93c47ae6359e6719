namespace TarDistillation;

// Read by the ConfigurationManager plugin through its field names, so only the fields
// this mod sets are declared here.
#pragma warning disable 0169, 0414 // May be unused

internal class ConfigurationManagerAttributes
{
    // Whether only an admin may change the setting; admin-only values are synced from the server.
    public bool? IsAdminOnly;
}
