using Bririmex.ViewModels;
using Xunit;

namespace Bririmex.Tests;

/// <summary>
/// The temporary-file locations on folders the tests make. The status brushes are WinUI
/// SolidColorBrushes and are built only on Windows; files held open can be deleted here, so the
/// in-use skip is Windows-only too.
/// </summary>
public class OtherTests
{
    [Fact]
    public async Task Clean_empties_the_selected_folder_and_reports_the_space_freed()
    {
        var folder = TestSupport.NewFolder();
        File.WriteAllBytes(Path.Combine(folder, "a.tmp"), new byte[3 * 1024 * 1024]);
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        File.WriteAllBytes(Path.Combine(folder, "sub", "b.tmp"), new byte[1024 * 1024]);
        var untouched = TestSupport.NewFolder();
        File.WriteAllText(Path.Combine(untouched, "keep.tmp"), "keep");
        var viewModel = new OtherViewModel(new List<(string, string)> { ("Test temp", folder), ("Not selected", untouched) });

        await viewModel.RefreshCommand.ExecuteAsync(null);
        var option = viewModel.Options[0];
        Assert.Equal("4.0 MB", option.GetLocationDescription());
        Assert.Equal("LOW", option.GetLocationStatus());
        option.SetIsSelected(true);

        await viewModel.CleanCommand.ExecuteAsync(null);

        Assert.True(Directory.Exists(folder));
        Assert.Empty(Directory.EnumerateFileSystemEntries(folder));
        Assert.True(File.Exists(Path.Combine(untouched, "keep.tmp")));
        Assert.Equal("4.0 MB freed", viewModel.FreedText);
        Assert.Equal("0.0 MB", viewModel.Options[0].GetLocationDescription());
        Assert.True(viewModel.Options[0].GetIsSelected());
    }

    [Fact]
    public async Task Status_changes_at_100_MB_and_at_1_GB()
    {
        const long megabyte = 1024 * 1024;
        var sizes = new[] { 100 * megabyte - 1, 100 * megabyte, 1024 * megabyte - 1, 1024 * megabyte };
        var locations = new List<(string, string)>();
        foreach (var size in sizes)
        {
            var folder = TestSupport.NewFolder();
            // Sparse: the length is set without writing the bytes.
            using (var file = File.Create(Path.Combine(folder, "big.tmp")))
            {
                file.SetLength(size);
            }

            locations.Add((size.ToString(), folder));
        }

        var viewModel = new OtherViewModel(locations);
        await viewModel.RefreshCommand.ExecuteAsync(null);

        Assert.Equal(new[] { "LOW", "HIGH", "HIGH", "CRITICAL" }, viewModel.Options.Select(option => option.GetLocationStatus()));
        foreach (var (_, folder) in locations)
        {
            Directory.Delete(folder, true);
        }
    }
}
