/*
 * Lets a caller test a ShortcutProcessorContext with CanHandle and process it asynchronously with
 * HandleAsync.
 */
using System.Threading.Tasks;

namespace Application.Shortcut.Handlers
{
    internal interface IShortcutHandler
    {
        bool CanHandle(ShortcutProcessorContext context);
        Task HandleAsync(ShortcutProcessorContext context);
    }
}
