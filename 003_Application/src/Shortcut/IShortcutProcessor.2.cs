using System.Threading.Tasks;

namespace Application.Shortcut
{
    /// <summary>
    /// Entry point for handling a shortcut file opened by the user.
    /// </summary>
    public interface IShortcutProcessor
    {
        /// <summary>
        /// Takes the path of the shortcut file to process.
        /// </summary>
        Task ProcessAsync(string filePath);
    }
}
