// Stand-in for iikoFront's Resto.Front.Api: the host's notifications; the host raises them.
using System;
using System.Reactive.Subjects;

namespace Resto.Front.Api
{
    public class NotificationService
    {
        private readonly Subject<DateTime> _cafeSessionClosed = new();

        public IObservable<DateTime> CafeSessionClosed => _cafeSessionClosed;

        public void CloseCafeSession() => _cafeSessionClosed.OnNext(DateTime.Now);
    }
}
