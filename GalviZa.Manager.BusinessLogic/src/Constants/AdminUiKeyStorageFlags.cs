/*
 * Picks the key storage flags for loading X509 certificates. Keys are ephemeral, kept in memory
 * only, on every platform except macOS, which does not support ephemeral keys and gets the default
 * key set instead. Exportable is added in both cases.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace GalviZa.Manager.BusinessLogic.Constants;

public static class AdminUiKeyStorageFlags
{
    public static X509KeyStorageFlags GetX509KeyStorage()
    {
        return
            (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? X509KeyStorageFlags.DefaultKeySet : X509KeyStorageFlags.EphemeralKeySet)
            | X509KeyStorageFlags.Exportable;
    }
}
