using System.IO;
using System.Threading.Tasks;
using Application.Shortcut;
using Domain.Shortcut;

namespace FenleLio.WindowsConnector.Infrastructure
{
    /// <summary>
    /// Stands in for the shortcut windows: prints the processing status and the shortcut file.
    /// </summary>
    public class ConsoleShortcutUILoader : IShortcutUILoader
    {
        private readonly TextWriter _output;

        public ConsoleShortcutUILoader(TextWriter output)
        {
            _output = output;
        }

        public Task LoadAsync(ShortcutProcessingStatus shortcutProcessingStatus, ShortcutProcessorContext context)
        {
            return _output.WriteLineAsync($"Shortcut {shortcutProcessingStatus}: {context?.FilePath}");
        }
    }
}
