// Stand-in for iikoFront's Resto.Front.Api: the host's dialogs, handed to a plug-ins menu button.
namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
    }
}
