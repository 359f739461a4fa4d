/*
 * Appends lines stamped with the UTC time to one log file under App_Data in the application's base
 * folder, but only when the logger was built with enabled set; it can also empty that file. A
 * static one-slot semaphore, shared by every instance, serializes appends and clearing so that
 * concurrent lines don't interleave. The other classes only hold constant names.
 */
namespace MelveVo.Plugin.Misc.MultiLanguageSitemap.Logger
{
    /// <summary>
    /// Writes the plug-in's debug trace to its log file in the application's data folder
    /// </summary>
    public class ZENDATRALogger
    {
        /// <summary>
        /// Static, so that separate logger instances still take turns on the same file.
        /// </summary>
        private static readonly SemaphoreSlim _fileLock = new(1, 1);
        private readonly bool _enabled;

        public ZENDATRALogger(bool enabled)
        {
            _enabled = enabled;
        }

        public string GetLogFilePath()
        {
            return Path.Combine(AppContext.BaseDirectory, "App_Data", "MultiLanguageSitemap.log");
        }

        public async Task LogMessageAsync(string message)
        {
            // A disabled logger writes nothing, but ClearLogFile does not check this flag.
            if (!_enabled)
                return;
            var logFile = GetLogFilePath();
            await _fileLock.WaitAsync();
            try
            {
                // Creates App_Data if it is missing, so the first append does not fail for lack of
                // the folder.
                Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                // The "O" format writes the time in round-trip ISO 8601 form, and each message
                // ends with the platform's newline.
                await File.AppendAllTextAsync(logFile, $"{DateTime.UtcNow:O} {message}{Environment.NewLine}");
            }
            finally
            {
                _fileLock.Release();
            }
        }

        public void LogMessage(string message)
        {
            LogMessageAsync(message).GetAwaiter().GetResult();
        }

        public void ClearLogFile()
        {
            var logFile = GetLogFilePath();
            _fileLock.Wait();
            try
            {
                // Empties the file rather than deleting it; if no file exists, none is created.
                if (File.Exists(logFile))
                    File.WriteAllText(logFile, string.Empty);
            }
            finally
            {
                _fileLock.Release();
            }
        }
    }

    public static class PluginLog
    {
        /// <summary>
        /// The address of the settings page, relative to the store
        /// </summary>
        public const string SystemName = "Admin/MultiLanguageSitemapSettings";

        /// <summary>
        /// The admin menu group's title
        /// </summary>
        public const string Title = "MelveVo";
    }

    public static class ZENDATRAPluginDefaults
    {
        public const string SystemName = "MelveVo.Plugin.Misc.MultiLanguageSitemap";
    }
}
