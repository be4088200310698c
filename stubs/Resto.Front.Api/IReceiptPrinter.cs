// Stand-in for iikoFront's Resto.Front.Api: the host's receipt printer, handed to a plug-ins menu button.
namespace Resto.Front.Api
{
    public interface IReceiptPrinter
    {
    }
}
