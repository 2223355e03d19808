/*
 * Reads an IIS site name from the 64-bit local-machine registry, stops and starts that site
 * through ServerManager, then starts a named application pool if it exists.
 */
using System.Linq;
using Microsoft.Win32;
using Microsoft.Web.Administration;

namespace SiteRestart
{
    class Program
    {
        static void Main(string[] args)
        {
            // Opening the 64-bit view makes a 32-bit process read the same key a 64-bit one would.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                using (RegistryKey settings = hklm.OpenSubKey(@"SOFTWARE\RenviRex\AdminUI"))
                {

                    string siteName = (string)settings.GetValue("ApiSiteName");

                    using (ServerManager serverManager = new ServerManager())
                    {
                        // SingleOrDefault yields null when no site has this name, which skips the
                        // restart.
                        var site = serverManager.Sites.SingleOrDefault(x => x.Name == siteName);

                        if (site != null)
                        {
                            site.Stop();
                            site.Start();
                        }
                        // The pool is looked up and started whether or not the site was found.
                        var appPool = serverManager.ApplicationPools.SingleOrDefault(x => x.Name == "IdentityApiAppPool");
                        if (appPool != null)
                        {
                            appPool.Start();
                        }
                    }
                }
            }
        }
    }
}
