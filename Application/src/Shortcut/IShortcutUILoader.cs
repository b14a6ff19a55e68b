using System.Threading.Tasks;
using Domain.Shortcut;

namespace Application.Shortcut
{
    /// <summary>
    /// Loads UI for shortcut processing.
    /// </summary>
    public interface IShortcutUILoader
    {
        /// <summary>
        /// Loads UI for shortcut processing.
        /// </summary>
        /// <param name="shortcutProcessingStatus">
        /// Overall shortcut processing status.
        /// </param>
        /// <param name="context">
        /// An instance of ShortcutProcessorContext
        /// </param>
        Task LoadAsync(ShortcutProcessingStatus shortcutProcessingStatus, ShortcutProcessorContext context);
    }
}
