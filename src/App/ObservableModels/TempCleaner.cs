namespace App.ObservableModels;

/// <summary>
/// Measures and empties temporary-file folders.
/// </summary>
public static class TempCleaner
{
    private const long Megabyte = 1024L * 1024;
    private const long Gigabyte = 1024L * Megabyte;

    private static readonly EnumerationOptions Everything = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };

    /// <summary>
    /// The bytes of every file below the folder; 0 when it cannot be read.
    /// </summary>
    public static long Measure(string path)
    {
        try
        {
            return new DirectoryInfo(path).EnumerateFiles("*", Everything).Sum(file => file.Length);
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>
    /// Deletes what the folder holds and keeps the folder. Files in use, and the folders that
    /// still hold them, are skipped.
    /// </summary>
    public static void Clean(string path)
    {
        var folder = new DirectoryInfo(path);
        if (!folder.Exists)
        {
            return;
        }

        foreach (var file in folder.EnumerateFiles("*", Everything).ToList())
        {
            try
            {
                file.Delete();
            }
            catch
            {
            }
        }

        foreach (var subFolder in folder.EnumerateDirectories().ToList())
        {
            try
            {
                subFolder.Delete(true);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// LOW under 100 MB, HIGH under 1 GB, CRITICAL from there on.
    /// </summary>
    public static string StatusFor(long bytes) => bytes < 100 * Megabyte ? "LOW" : bytes < Gigabyte ? "HIGH" : "CRITICAL";

    public static string FormatSize(long bytes) => bytes >= Gigabyte ? $"{bytes / (double)Gigabyte:0.0} GB" : $"{bytes / (double)Megabyte:0.0} MB";
}
