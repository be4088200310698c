// Stand-in for iikoFront's Resto.Front.Api: the interface of the class iikoFront creates for a plug-in.
using System;

namespace Resto.Front.Api
{
    public interface IFrontPlugin : IDisposable
    {
    }
}
