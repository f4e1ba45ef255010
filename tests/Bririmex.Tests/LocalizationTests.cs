using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using App.ObservableModels;
using Xunit;

namespace Bririmex.Tests;

public class LocalizationTests
{
    private static Dictionary<string, string> ShippedTable(string fileName)
    {
        var path = Path.Combine(AppContext.BaseDirectory, Defaults.Strings.LocalizationDirectoryName(), Defaults.Strings.UiDirectoryName(), fileName);
        return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
    }

    [Fact]
    public void Translate_reads_the_table_of_the_current_language()
    {
        var english = ShippedTable(Defaults.Strings.LocalResourceFileName());
        var japanese = ShippedTable(Defaults.Strings.UiResourceFileName());
        var manager = new LocalizationManager { Language = ThemeMode.English };

        Assert.Equal(english[Defaults.Strings.BR()], manager.Translate(Defaults.Strings.BR()));
        // Keys are looked up ignoring case, so BS and Bs are two keys only through their values.
        Assert.Equal(english[Defaults.Strings.Bs()], manager.Translate(Defaults.Strings.Bs().ToUpperInvariant()));
        Assert.NotEqual(manager.Translate(Defaults.Strings.BS()), manager.Translate(Defaults.Strings.Bs()));

        manager.Language = ThemeMode.Japanese;
        Assert.Equal(japanese[Defaults.Strings.BR()], manager.Translate(Defaults.Strings.BR()));
        Assert.NotEqual(english[Defaults.Strings.BR()], japanese[Defaults.Strings.BR()]);

        Assert.Equal("fallback", manager.Translate("missing key", "fallback"));
        Assert.Equal("missing key", manager["missing key"]);
    }

    [Fact]
    public void Chosen_language_is_saved_and_loaded_by_a_new_instance()
    {
        var raised = 0;
        var manager = new LocalizationManager { Language = ThemeMode.English };
        manager.AddLanguageChanged(() => raised++);

        manager.Language = ThemeMode.Japanese;
        manager.Language = ThemeMode.Japanese;

        Assert.Equal(1, raised);
        Assert.Equal(ThemeMode.Japanese, new LocalizationManager().Language);
        manager.Language = ThemeMode.English;
        Assert.Equal(ThemeMode.English, new LocalizationManager().Language);
    }

    [Fact]
    public void MachineFingerprint_without_registry_hashes_machine_and_user()
    {
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + Defaults.Strings.SJ() + Environment.UserName)));
        var separator = Defaults.Strings.Ik();
        var expected = Defaults.Strings.Si() + string.Join(separator, hash[..4], hash[4..8], hash[8..12], hash[12..16]);

        Assert.Equal(expected, MachineFingerprint.GetFingerprint());
    }
}
