/*
 * Command-line tool that, run as administrator with a version string as its first argument,
 * deletes the Windows Installer and uninstall registry keys left by that AdminUI version under
 * HKEY_LOCAL_MACHINE, so the product can be installed again. Main checks the administrator role,
 * then RunApplication chooses either a fixed key list for 2.4.0 or a per-version code set that
 * RemoveLegacyInstall expands into registry paths. Deletions go through DeleteRegKey or
 * DeleteRegKeyAllSubTrees, which open the parent key writable, skip a missing parent, and log each
 * failure instead of stopping. Results are appended to a dated text file in the temp folder by
 * WriteLog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using Microsoft.Win32;

namespace _24Upgrade
{
    class Program
    {
        /// <summary>
        /// Holds the identifiers of one released version that RemoveLegacyInstall turns into key
        /// names: EncodedProductCode names the Features, Products and UserData keys, ProductCode
        /// and UninstallerProductCode name the Dependencies keys, and UninstallerProductCode also
        /// names the Uninstall keys.
        /// </summary>
        private struct VersionProductCodes
        {
            public string Version;
            public string ProductCode;
            public string EncodedProductCode;
            public string UninstallerProductCode;
            /// <summary>
            /// Shared by every version, so the UpgradeCodes keys removed for any version are the
            /// same keys; it holds the same value as the AdminUIUpgradeCode constant used by the
            /// 2.4.0 path.
            /// </summary>
            public static string UpgradeCode = "1D7CE2B5A0B0A764AAB4A47416DBB0D8"; // AdminUI
            public VersionProductCodes(string version, string productCode, string encodedProductCode, string uninstallerProductCode)
            {
                Version = version;
                ProductCode = productCode;
                EncodedProductCode = encodedProductCode;
                UninstallerProductCode = uninstallerProductCode;
            }

        }

        /// <summary>
        /// One key to delete: Location is the parent path (with trailing backslash) opened under a
        /// base key, Key is the child removed from it, and Name is only a label written to the log.
        /// </summary>
        private struct RegistryEntry
        {
            public readonly string Location;
            public readonly string Key;
            public readonly string Name;

            public RegistryEntry(string location, string key, string name)
            {
                Location = location;
                Key = key;
                Name = name;
            }
        }

        //AdminUI may have a legacy installer instance attached to it which will prevent it from reinstalling. It must be removed prior to updating AdminUI.
        const string AdminUIUpgradeCode = "1D7CE2B5A0B0A764AAB4A47416DBB0D8";

        /// <summary>
        /// Expression-bodied properties, so each access builds a fresh struct; RunApplication maps
        /// each version string to one of these.
        /// </summary>
        static VersionProductCodes AdminUI234 => new VersionProductCodes("2.3.4", "{7D8EDF04-747B-47F6-A1D2-C63196BB03BC}", "40FDE8D7B7476F741A2D6C1369BB30CB", "{f0d59a3f-b088-43ce-954e-9b50a92c676e}");
        static VersionProductCodes AdminUI233 => new VersionProductCodes("2.3.3", "{EA68A83B-CF61-4FE0-8539-4E1254FB7AC3}", "B38A86AE16FC0EF45893E42145BFA73C", "{9aebdc52-50bf-429e-9806-2ce9887cb759}");
        static VersionProductCodes AdminUI232 => new VersionProductCodes("2.3.2", "{7322E7E1-87A0-47FD-AB22-59D0B51E03BD}", "1E7E22370A78DF74BA22950D5BE130DB", "{99bc7e74-644f-4701-8b7a-03c0077ee627}");
        static VersionProductCodes AdminUI231 => new VersionProductCodes("2.3.1", "{95452E97-B2A7-4041-992C-B64CDDCAAF56}", "79E254597A2B140499C26BC4DDACFA65", "{cf1306c8-dbe1-4a4b-905a-5a41818b3f8b}");
        static VersionProductCodes AdminUI230 => new VersionProductCodes("2.3.0", "{B0683CA2-D738-4E49-9BF3-B7E604B396AD}", "2AC3860B837D94E4B93F7B6E403B69DA", "{2bcc776f-1ae9-4412-b26e-ce8849356444}");
        static VersionProductCodes AdminUI222 => new VersionProductCodes("2.2.2", "{3B79A400-9D0A-4950-BB8F-88350DC6C039}", "004A97B3A0D90594BBF88853D06C0C93", "{a723e1cb-b0f6-4d89-9703-c60d92bc05fa}");
        static VersionProductCodes AdminUI220 => new VersionProductCodes("2.2.0", "{1544A15A-28C2-4E0E-A8D3-7A8E73C36473}", "A51A44512C82E0E48A3DA7E8373C4637", "{328fbf1c-b499-4978-8377-2f78c198c40f}");

        /// <summary>
        /// Checked first in Main because writing to and deleting keys under HKEY_LOCAL_MACHINE
        /// needs administrator rights.
        /// </summary>
        private static bool IsAdministrator => (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);
        /// <summary>
        /// Each access opens a new base key handle on the 32-bit registry view; the 64-bit property
        /// below does the same for the 64-bit view.
        /// </summary>
        private static RegistryKey localKey32=>RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
        private static RegistryKey localKey64=> RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        /// <summary>
        /// Builds the key list for one legacy version and deletes each entry with its whole
        /// subtree, first through the 64-bit view and then through the 32-bit view.
        /// </summary>
        static void RemoveLegacyInstall(VersionProductCodes codes)
        {
            WriteLog("Attempting to remove AdminUI Version "+ codes.Version);
            List<RegistryEntry> entries = new List<RegistryEntry>()
            {
                
                new RegistryEntry("SOFTWARE\\Classes\\Installer\\Features\\", codes.EncodedProductCode, "AdminUI_Software/Classes/Installer/Features"),
                new RegistryEntry("SOFTWARE\\Classes\\Installer\\Products\\", codes.EncodedProductCode, "AdminUI_Software/Classes/Installer/Products"),
                new RegistryEntry("SOFTWARE\\Classes\\Installer\\UpgradeCodes\\",VersionProductCodes.UpgradeCode,"AdminUI_Software/Classes/Installer/UpgradeCodes" ),
                new RegistryEntry("SOFTWARE\\Classes\\Installer\\Dependencies\\",codes.ProductCode,"AdminUI_Software/Classes/Installer/Dependencies" ),
                new RegistryEntry("SOFTWARE\\Classes\\Installer\\Dependencies\\",codes.UninstallerProductCode, "AdminUI_Software/Classes/Installer/Dependencies"),

                new RegistryEntry(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\", VersionProductCodes.UpgradeCode, @"AdminUI_Software/Microsoft/Windows/CurrentVersion/Installer/UpgradeCodes"),
                new RegistryEntry(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\", codes.EncodedProductCode, @"AdminUI_Software/Microsoft/Windows/CurrentVersion/Installer/UserData/S-1-5-18/Products"),
                new RegistryEntry(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\", codes.EncodedProductCode, @"AdminUI_Software/Microsoft/Windows/CurrentVersion/Installer/UserData/S-1-5-18/Components"),

                new RegistryEntry(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\", codes.UninstallerProductCode, "AdminUI_Software/Microsoft/Windows/CurrentVersion/Uninstall"),
                new RegistryEntry(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\", codes.UninstallerProductCode,"AdminUI_Software/WOW6432Node/Microsoft/Windows/CurrentVersion/Uninstall" )

            };
            entries.ForEach(x => DeleteRegKeyAllSubTrees(localKey64, x.Location, x.Key, x.Name)); // This will recursively delete all sub keys :) 
            // Second pass over the same paths through the 32-bit view; where a parent is already
            // gone the entry is skipped silently, and where the child is gone the failure is only
            // logged.
            entries.ForEach(x => DeleteRegKeyAllSubTrees(localKey32, x.Location, x.Key, x.Name));

        }

        /// <summary>
        /// Returns 1 only when not run as administrator; otherwise 0, even when the removal failed,
        /// so the outcome can only be read from the log.
        /// </summary>
        static int Main(string[] args)
        {
            if(IsAdministrator == false)
            {
                WriteLog("Not admin");
                return 1;
            }
            // With no argument, args[0] throws, the catch logs the exception message, and Main
            // still returns 0.
            try
	        {
                RunApplication(args[0]);
            }
            catch (Exception e)
            {
                WriteLog(e.Message);
            }
            return 0;
        }

        /// <summary>
        /// Matches the exact version text, such as "2.3.4"; any other string, including "2.3.5" or
        /// different spacing, falls to the default case, which only logs and deletes nothing.
        /// </summary>
        static void RunApplication(string version)
        {            
            switch(version)
            {
                default:
                    WriteLog($"Version {version} not supported");
                    break;
                // Version 2.4.0 has no VersionProductCodes entry and uses its own explicit list of
                // keys instead.
                case "2.4.0": Remove24InstallationReg(); break;
                case "2.3.4": RemoveLegacyInstall(AdminUI234); break;
                case "2.3.3": RemoveLegacyInstall(AdminUI233); break;
                case "2.3.2": RemoveLegacyInstall(AdminUI232); break;
                case "2.3.1": RemoveLegacyInstall(AdminUI231); break;
                case "2.3.0": RemoveLegacyInstall(AdminUI230); break;
                case "2.2.2": RemoveLegacyInstall(AdminUI222); break;
                case "2.2.0": RemoveLegacyInstall(AdminUI220); break;

            }

        }

        /// <summary>
        /// Opens the file, appends one line and closes it on every call, so entries from each run
        /// of the same day accumulate in one file, and a new file starts each calendar day.
        /// </summary>
        static void WriteLog(string strLog)
        {
            FileStream fileStream = null;
            string logFilePath = Path.GetTempPath();
            // For example, on 7 March 2024 the file name is 24UpgradeLog-03-07-2024.txt inside the
            // user's temp folder.
            logFilePath =logFilePath + "24UpgradeLog-" + DateTime.Today.ToString("MM-dd-yyyy") + ".txt";
            FileInfo logFileInfo = new FileInfo(logFilePath);
            DirectoryInfo logDirInfo = new DirectoryInfo(logFileInfo.DirectoryName);
            // Creates the temp folder if it does not exist, so the file creation below cannot fail
            // for a missing directory.
            if (!logDirInfo.Exists)
                logDirInfo.Create();
            if (!logFileInfo.Exists)
            {
                fileStream = logFileInfo.Create();
            }
            else
            {
                fileStream = new FileStream(logFilePath, FileMode.Append);
            }
            // Closing the writer also closes the underlying FileStream, which releases the file
            // before the next call opens it again.
            StreamWriter log = new StreamWriter(fileStream);
            log.WriteLine(strLog);
            log.Close();
        }


        /// <summary>
        /// Deletes the fixed set of keys written by the 2.4.0 installer; each array holds the
        /// parent path, the child key name and a log label in positions 0, 1 and 2. Always returns
        /// true, so failed deletions show up only in the log.
        /// </summary>
        static bool Remove24InstallationReg()
        {
            string[] arrClasses64_Fea = { "SOFTWARE\\Classes\\Installer\\Features\\", "A9EE0521D5F5E62448007E25A4506B70", "AdminUIFeatures" };
			string[] arrClasses64_Pro = { "SOFTWARE\\Classes\\Installer\\Products\\", "A9EE0521D5F5E62448007E25A4506B70", "AdminUIProduct" };

            string[] arrClasses64_Fea_Sample = { "SOFTWARE\\Classes\\Installer\\Features\\", "9CC98C6B14D52A441B11714848BD244F", "SampleFeatures" };
			string[] arrClasses64_Pro_Sample = { "SOFTWARE\\Classes\\Installer\\Products\\", "9CC98C6B14D52A441B11714848BD244F", "InstallerProducts" };
            string[] arrClasses64_UpgraCode = { "SOFTWARE\\Classes\\Installer\\UpgradeCodes\\", AdminUIUpgradeCode, "InstallerProductCode" };
            string[] arrClasses64_UpgraCode_Sample = { "SOFTWARE\\Classes\\Installer\\UpgradeCodes\\", "DBCC1D74C77990F48A6248B49DEDEFB8", "SampleProductCode" };

            string[] arrCurrVer_UserData = { "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Products\\", "A9EE0521D5F5E62448007E25A4506B70", "CurrentVersionUserData" };
            string[] arrCurrVer_Uninstall64 = { "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\", "{1250EE9A-5F5D-426E-8400-E7524A05B607}", "CurrentVersionUninstaller64" };
            string[] arrCurrVer_Uninstall32 = { "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\", "{012c29b5-66d7-4570-bfca-9ef2b11430d7}", "CurrentVersionUninstaller32" };

            string[] arrCurrVer_UpgraCode = { "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UpgradeCodes\\", AdminUIUpgradeCode, "CurrentVersionUpgradeCodes" };
            string[] arrCurrVer_UpgraCode_Sample = { "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UpgradeCodes\\", "DBCC1D74C77990F48A6248B49DEDEFB8", "SampleUpgradeCodes" };

            // Parent path shared by all the component keys listed below.
            string arrCurrVer_UserData_Comp = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\Components\\";
            string[] arrCurrVer_UserData_UIWebSite = { arrCurrVer_UserData_Comp, "5882DB639E851854F8C38589A3CA42B4" , "UIWebSiteComp" };
            string[] arrCurrVer_UserData_APIWebSite = { arrCurrVer_UserData_Comp, "FA3D0E9D7113A0C40B12AD5118B833A4" , "APIWebsiteComp" };
            string[] arrCurrVer_UserData_UIAppPool = { arrCurrVer_UserData_Comp, "8C22111CAADA61E4DAA93DD0F6F6468E" ,  "UIAppPoolComp"};
            string[] arrCurrVer_UserData_APIAppPool = { arrCurrVer_UserData_Comp, "97F1A6FA9E070B84D941ADCCB766F548" ,  "APIAppPoolComp" };
            string[] arrCurrVer_UserData_AdminUIReg1 = { arrCurrVer_UserData_Comp, "8E58C9939D5E8BB4CB684C7936E08808" ,  "AdminUIReg1" };
            string[] arrCurrVer_UserData_AdminUIReg2 = { arrCurrVer_UserData_Comp, "E27DA6A058FA96F4B8C34A69FA90A80D" ,  "AdminUIReg2" };
            string[] arrCurrVer_UserData_AdminUIReg3 = { arrCurrVer_UserData_Comp, "2ED14D42169DAB55A8168F5283F847EE" ,  "AdminUIReg3" };
            string[] arrCurrVer_UserData_SampleReg = { arrCurrVer_UserData_Comp, "394907F4978144D588A82E9F8A39B525" ,  "SampleReg" };
            string[] arrCurrVer_UserData_SiteBinding = { arrCurrVer_UserData_Comp, "49A1CFADEF35AA24A91A4DC82A4CF34B" ,  "SiteBinding" };
            string[] arrCurrVer_UserData_SampleReg2 = { arrCurrVer_UserData_Comp, "04D19C14604A472469FC4287E8CDA8F8" ,  "SampleReg2"};
            string[] arrCurrVer_UserData_SampleReg3 = { arrCurrVer_UserData_Comp, "06976F03E58B520448C4C70859703893" ,  "SampleReg3" };
            string[] arrCurrVer_UserData_SampleReg4 = { arrCurrVer_UserData_Comp, "070EBE707C9833B4B84977E9679C67D0" ,  "SampleReg4" };

			// The WOW6432Node Uninstall key is deleted through the 32-bit view, while every later
			// key goes through the 64-bit view.
			RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
			DeleteRegKey(localKey, arrCurrVer_Uninstall32[0], arrCurrVer_Uninstall32[1], "CurrentVersionUninstaller32",false);
	
			RegistryKey localKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
			// These three product keys are removed with DeleteSubKeyTree because they may contain
			// child keys, which a plain DeleteSubKey would refuse to delete.
			DeleteRegKey(localKey64, arrCurrVer_UserData[0], arrCurrVer_UserData[1], "CurrentVersionUserData", true);
			DeleteRegKey(localKey64, arrClasses64_Pro[0], arrClasses64_Pro[1], "AdminUIProduct",true);
			DeleteRegKey(localKey64, arrClasses64_Pro_Sample[0], arrClasses64_Pro_Sample[1], "SampleProduct",true);

			// The calls from here on use the default non-tree delete, which throws and logs a
			// failure if the key is missing or still has child keys; either way the remaining
			// deletions still run.
			DeleteRegKey(localKey64, arrClasses64_Fea[0], arrClasses64_Fea[1], arrClasses64_Fea[2]);
			DeleteRegKey(localKey64, arrClasses64_Fea_Sample[0], arrClasses64_Fea_Sample[1], arrClasses64_Fea_Sample[2]);

			DeleteRegKey(localKey64, arrClasses64_UpgraCode[0], arrClasses64_UpgraCode[1], arrClasses64_UpgraCode[2]);
			DeleteRegKey(localKey64, arrClasses64_Pro_Sample[0], arrClasses64_Pro_Sample[1], arrClasses64_Pro_Sample[2]);
			DeleteRegKey(localKey64, arrClasses64_UpgraCode_Sample[0], arrClasses64_UpgraCode_Sample[1], arrClasses64_UpgraCode_Sample[2]);

			DeleteRegKey(localKey64, arrCurrVer_Uninstall64[0], arrCurrVer_Uninstall64[1], arrCurrVer_Uninstall64[2]);

			DeleteRegKey(localKey64, arrCurrVer_UpgraCode[0], arrCurrVer_UpgraCode[1], arrCurrVer_UpgraCode[2]);
			DeleteRegKey(localKey64, arrCurrVer_UpgraCode_Sample[0], arrCurrVer_UpgraCode_Sample[1], arrCurrVer_UpgraCode_Sample[2]);

			DeleteRegKey(localKey64, arrCurrVer_UserData_UIWebSite[0], arrCurrVer_UserData_UIWebSite[1], arrCurrVer_UserData_UIWebSite[2]);
			DeleteRegKey(localKey64, arrCurrVer_UserData_APIWebSite[0], arrCurrVer_UserData_APIWebSite[1], arrCurrVer_UserData_APIWebSite[2]);
			DeleteRegKey(localKey64, arrCurrVer_UserData_UIAppPool[0], arrCurrVer_UserData_UIAppPool[1], arrCurrVer_UserData_UIAppPool[2]);
			DeleteRegKey(localKey64, arrCurrVer_UserData_APIAppPool[0], arrCurrVer_UserData_APIAppPool[1], arrCurrVer_UserData_APIAppPool[2]);
			DeleteRegKey(localKey64, arrCurrVer_UserData_SiteBinding[0], arrCurrVer_UserData_SiteBinding[1], arrCurrVer_UserData_SiteBinding[2]);
			DeleteRegKey(localKey64, arrCurrVer_UserData_AdminUIReg1[0], arrCurrVer_UserData_AdminUIReg1[1], arrCurrVer_UserData_AdminUIReg1[2]);
			DeleteRegKey(localKey64, arrCurrVer_UserData_AdminUIReg2[0], arrCurrVer_UserData_AdminUIReg2[1], arrCurrVer_UserData_AdminUIReg2[2]);
			DeleteRegKey(localKey64, arrCurrVer_UserData_AdminUIReg3[0], arrCurrVer_UserData_AdminUIReg3[1], arrCurrVer_UserData_AdminUIReg3[2]);
			DeleteRegKey(localKey64, arrCurrVer_UserData_SampleReg[0], arrCurrVer_UserData_SampleReg[1], arrCurrVer_UserData_SampleReg[2]);
			DeleteRegKey(localKey64, arrCurrVer_UserData_SampleReg2[0], arrCurrVer_UserData_SampleReg2[1], arrCurrVer_UserData_SampleReg2[2]);
			DeleteRegKey(localKey64, arrCurrVer_UserData_SampleReg3[0], arrCurrVer_UserData_SampleReg3[1], arrCurrVer_UserData_SampleReg3[2]);
			DeleteRegKey(localKey64, arrCurrVer_UserData_SampleReg4[0], arrCurrVer_UserData_SampleReg4[1], arrCurrVer_UserData_SampleReg4[2]);

			return true;

        }

        /// <summary>
        /// Opens the parent writable and removes the named child after clearing everything beneath
        /// it; a missing parent is skipped without a log line, while a missing child makes
        /// OpenSubKey return null, the recursion throws, and the catch logs the failure.
        /// </summary>
        static void DeleteRegKeyAllSubTrees(RegistryKey reg, string regLocation, string regId,string name)
        {
            using (RegistryKey oldKey = reg.OpenSubKey(regLocation, writable: true))
            {
                if (oldKey != null)
                {
                    try
                    {
                        // Children must be removed first, because DeleteSubKey refuses to delete a
                        // key that still has subkeys.
                        RecursiveDeleteSubKeys(oldKey.OpenSubKey(regId,true));
                        oldKey.DeleteSubKey(regId);
                        WriteLog("Deleted Sub Key tree " + name);
                    }
                    catch (Exception e)
                    {
                        WriteLog("Could not delete Sub Key  " + name + " : " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first: for key A with child B that has child C, the call on B deletes C, then A
        /// deletes B, and the caller finally deletes A itself.
        /// </summary>
        static void RecursiveDeleteSubKeys(RegistryKey key)
        {
            if(key.SubKeyCount > 0)
            {
                // The names are read into an array before the loop, so deleting subkeys while
                // iterating does not disturb the enumeration.
                foreach (string subkeyName in key.GetSubKeyNames())
                {
                    RecursiveDeleteSubKeys(key.OpenSubKey(subkeyName, true));
                    key.DeleteSubKey(subkeyName);
                }
            }
        }

        /// <summary>
        /// subKeyTree chooses DeleteSubKeyTree, which removes the key with all descendants, over
        /// DeleteSubKey, which removes only a key that has no children. Both branches log the same
        /// success text, so the log does not show which branch ran.
        /// </summary>
        static void DeleteRegKey(RegistryKey reg,string regLocation, string regId, string name, bool subKeyTree=false )
        {
            // A missing parent path returns null here, and the method then does nothing and logs
            // nothing.
            using (RegistryKey oldKey = reg.OpenSubKey(regLocation, writable: true))
            {
                if (oldKey != null)
                {
                    try
                    {
                        if(subKeyTree)
						{
                            oldKey.DeleteSubKeyTree(regId);
                            WriteLog("Deleted Sub Key tree " + name);
                        }
                        else 
						{
                            oldKey.DeleteSubKey(regId);
                            WriteLog("Deleted Sub Key tree " + name);
                        }
                    }
                    catch (Exception e)
                    {
                        // Catches every exception, including a missing child key or access denied,
                        // so a single failure never stops the deletions that follow.
                        WriteLog("Could not delete Sub Key  " + name + " : " + e.Message);
                    }
                }
            }
        }
    }
}
