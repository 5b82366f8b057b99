/*
 * Stand-in for the contract broker service. Contracts holds the plug-ins it serves, by contract
 * name, each a handler from the command to its reply data; the host adds them. A request for a
 * contract it does not serve gives no request task.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Evritra.Modern.ImController.ImClient.Models;

namespace Evritra.Modern.ImController.ImClient.Services
{
    public class BrokerRequestAgent
    {
        public static readonly ConcurrentDictionary<string, Func<ContractCommandRequest, string>> Contracts =
            new ConcurrentDictionary<string, Func<ContractCommandRequest, string>>();

        // options: the caller's request options; none are given here.
        public Task<ImClientRequestTask> MakeRequestAsync(ContractRequest request, object options,
            CancellationToken cancellationToken)
        {
            if (!Contracts.TryGetValue(request.Name, out var plugin))
            {
                return Task.FromResult<ImClientRequestTask>(null);
            }
            var reply = Task.Run(() => new BrokerResponseTask
            {
                Task = new BrokerResponse
                {
                    ContractResponse = new ContractResponse
                    {
                        Response = new ContractCommandResponse { Data = plugin(request.Command) }
                    }
                }
            }, cancellationToken);
            return Task.FromResult(new ImClientRequestTask { ResponseRetreivalTask = reply });
        }
    }
}

namespace Evritra.Modern.ImController.ImClient.Models
{
    public class ContractRequest
    {
        public string Name { get; set; }
        public ContractCommandRequest Command { get; set; }
    }

    public class ContractCommandRequest
    {
        public string Name { get; set; }
        public string Parameter { get; set; }
        public string RequestType { get; set; }
    }

    public class ImClientRequestTask
    {
        public Task<BrokerResponseTask> ResponseRetreivalTask { get; set; }
    }

    public class BrokerResponseTask
    {
        public BrokerResponse Task { get; set; }
    }

    public class BrokerResponse
    {
        public ContractResponse ContractResponse { get; set; }
    }

    public class ContractResponse
    {
        public ContractCommandResponse Response { get; set; }
    }

    public class ContractCommandResponse
    {
        public string Data { get; set; }
    }
}
