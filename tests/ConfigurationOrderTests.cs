/*
 * Checks the order in which DefaultConfigurationProvider picks its connection string. A
 * connectionStrings entry wins over an appSettings key, which wins over the value passed to
 * SetConnectionString, which wins over a built-in default. Each case writes a temporary
 * configuration file and runs the provider in a new application domain that uses that file. Values
 * cross between the domains through SetData and GetData.
 */
using System;
using System.IO;
using SelbeVel;
using Xunit;

// DefaultConfigurationProvider reads each configuration file in an application domain of its own.
public class ConfigurationOrderTests
{
    /// <summary>
    /// Shared by the first two cases, so only the connectionStrings entry differs between them.
    /// </summary>
    const string AppSetting = "<appSettings><add key='ConnectionString' value='app'/></appSettings>";

    [Fact]
    public void ConnectionStringsThenAppSettingsThenTheSetValueThenTheDefault()
    {
        Assert.Equal("cs", ProviderIn("<connectionStrings><add name='ConnectionString' connectionString='cs'/></connectionStrings>" + AppSetting, "set"));
        Assert.Equal("app", ProviderIn(AppSetting, "set"));
        Assert.Equal("set", ProviderIn("", "set"));
        // With nothing configured and an empty set value, the provider falls back to its built-in
        // default.
        Assert.Contains("Initial Catalog=TalratixLibrarySystem", ProviderIn("", ""));
    }

    static string ProviderIn(string settings, string setValue)
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "<configuration>" + settings + "</configuration>");
        AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file };
        AppDomain domain = AppDomain.CreateDomain("configuration", null, setup);
        try
        {
            domain.SetData("set", setValue);
            // DoCallBack runs a static method in the other domain, so the set value goes in, and
            // the result comes out, through the domain's data slots.
            domain.DoCallBack(ReadProvider);
            return (string)domain.GetData("result");
        }
        finally
        {
            // The domain is unloaded before the file is deleted, and both happen even when the
            // callback throws.
            AppDomain.Unload(domain);
            File.Delete(file);
        }
    }

    static void ReadProvider()
    {
        DefaultConfigurationProvider provider = new DefaultConfigurationProvider();
        provider.SetConnectionString((string)AppDomain.CurrentDomain.GetData("set"));
        AppDomain.CurrentDomain.SetData("result", provider.ConnectionString);
    }
}
