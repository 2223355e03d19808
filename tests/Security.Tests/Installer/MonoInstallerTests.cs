using System.Diagnostics;
using Xunit;

namespace Security.Tests.Installer;

/// <summary>
/// Runs the net48 installer helpers under Mono. Mono keeps HKLM as lower-cased folders under
/// $MONO_REGISTRY_PATH/LocalMachine (values in values.xml), so each test seeds a registry of its own.
/// </summary>
public class MonoInstallerTests : IDisposable
{
    private readonly string dir = Directory.CreateTempSubdirectory("mono-installer-").FullName;

    private static readonly string[] Keys234 =
    {
        @"SOFTWARE\Classes\Installer\Features\40FDE8D7B7476F741A2D6C1369BB30CB",
        @"SOFTWARE\Classes\Installer\Products\40FDE8D7B7476F741A2D6C1369BB30CB",
        @"SOFTWARE\Classes\Installer\UpgradeCodes\1D7CE2B5A0B0A764AAB4A47416DBB0D8",
        @"SOFTWARE\Classes\Installer\Dependencies\{7D8EDF04-747B-47F6-A1D2-C63196BB03BC}",
        @"SOFTWARE\Classes\Installer\Dependencies\{f0d59a3f-b088-43ce-954e-9b50a92c676e}",
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes\1D7CE2B5A0B0A764AAB4A47416DBB0D8",
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\40FDE8D7B7476F741A2D6C1369BB30CB",
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\40FDE8D7B7476F741A2D6C1369BB30CB",
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{f0d59a3f-b088-43ce-954e-9b50a92c676e}",
        @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{f0d59a3f-b088-43ce-954e-9b50a92c676e}",
    };

    [Fact]
    public void Upgrade_for_2_3_4_removes_its_keys_and_logs_it()
    {
        foreach (var key in Keys234) Seed(key);
        Seed(Keys234[1] + @"\SourceList\Media");
        Seed(@"SOFTWARE\Classes\Installer\Products\OtherProduct");

        Assert.Equal(0, Run("24Upgrade", "24Upgrade.exe", "2.3.4"));

        Assert.All(Keys234, key => Assert.False(Directory.Exists(KeyPath(key)), key));
        Assert.True(Directory.Exists(KeyPath(@"SOFTWARE\Classes\Installer\Products\OtherProduct")));
        var log = Log();
        Assert.StartsWith("Attempting to remove AdminUI Version 2.3.4", log);
        Assert.Contains("Deleted Sub Key tree AdminUI_Software/Classes/Installer/Products", log);
    }

    [Fact]
    public void Upgrade_for_an_unsupported_version_only_logs()
    {
        foreach (var key in Keys234) Seed(key);

        Assert.Equal(0, Run("24Upgrade", "24Upgrade.exe", "9.9.9"));

        Assert.All(Keys234, key => Assert.True(Directory.Exists(KeyPath(key)), key));
        Assert.Equal("Version 9.9.9 not supported", Log().Trim());
    }

    [Fact]
    public void SiteRestart_starts_the_api_site_and_its_app_pool()
    {
        Seed(@"SOFTWARE\RenviRex\AdminUI");
        File.WriteAllText(Path.Combine(KeyPath(@"SOFTWARE\RenviRex\AdminUI"), "values.xml"),
            "<values>\n<value name=\"ApiSiteName\" type=\"string\">AdminUI API</value>\n</values>\n");
        var iis = Path.Combine(dir, "iis.txt");
        File.WriteAllLines(iis, new[] { "site\tAdminUI API\tStopped", "site\tOther\tStopped", "pool\tIdentityApiAppPool\tStopped" });

        Assert.Equal(0, Run("SiteRestart", "SiteRestart.exe"));

        Assert.Equal(new[] { "site\tAdminUI API\tStarted", "site\tOther\tStopped", "pool\tIdentityApiAppPool\tStarted" }, File.ReadAllLines(iis));
    }

    private string KeyPath(string key) => Path.Combine(dir, "registry", "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));

    private void Seed(string key) => Directory.CreateDirectory(KeyPath(key));

    private string Log() => File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "tmp"), "24UpgradeLog-*.txt").Single());

    private int Run(string folder, string exe, params string[] args)
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "Security.sln"))) root = root.Parent!;
        var configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent!.Name;
        var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(root.FullName, folder, "bin", configuration, "net48", exe));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        Directory.CreateDirectory(Path.Combine(dir, "tmp"));
        start.Environment["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
        start.Environment["TMPDIR"] = Path.Combine(dir, "tmp");
        start.Environment["WEB_ADMINISTRATION_FILE"] = Path.Combine(dir, "iis.txt");
        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        process.StandardOutput.ReadToEnd();
        Assert.True(process.WaitForExit(60_000));
        Assert.Equal("", error.Result);
        return process.ExitCode;
    }

    public void Dispose() => Directory.Delete(dir, true);
}
