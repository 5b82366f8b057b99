/*
 * Stand-in for the operating system's app services. Services holds the app services on this
 * machine, by package family name and service name, each a handler of the ValueSet it is sent; the
 * host adds them. A connection opens only to a service in that table.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel.AppService
{
    public enum AppServiceConnectionStatus
    {
        Success,
        AppUnavailable
    }

    public class AppServiceConnection : IDisposable
    {
        public static readonly ConcurrentDictionary<(string PackageFamilyName, string AppServiceName), Action<ValueSet>>
            Services = new ConcurrentDictionary<(string, string), Action<ValueSet>>();

        private Action<ValueSet> _service;

        public string PackageFamilyName { get; set; }

        public string AppServiceName { get; set; }

        public Task<AppServiceConnectionStatus> OpenAsync()
        {
            return Task.FromResult(Services.TryGetValue((PackageFamilyName, AppServiceName), out _service)
                ? AppServiceConnectionStatus.Success
                : AppServiceConnectionStatus.AppUnavailable);
        }

        public Task SendMessageAsync(ValueSet message)
        {
            return Task.Run(() => _service(message));
        }

        public void Dispose()
        {
            _service = null;
        }
    }
}

namespace Windows.Foundation.Collections
{
    public class ValueSet : Dictionary<string, object>
    {
    }
}
