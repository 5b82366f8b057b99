/*
 * Wraps a contract name, command and XML payload into a ContractRequest and sends it through a
 * broker agent. It then awaits a second task that carries the response data string. Any failure
 * along the way yields null instead of an exception.
 */
using Evritra.Modern.ImController.ImClient.Models;
using Evritra.Modern.ImController.ImClient.Services;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evritra.Vantage.Installer.Services
{
    public class ImcRequestAgent
    {
        private readonly BrokerRequestAgent _brokerRequestAgent = new BrokerRequestAgent();

        public async Task<string> MakeRequestAsync(string contract, string command, string requestXml)
        {
            try
            {
                var contractRequest = new ContractRequest
                {
                    Name = contract,
                    Command = new ContractCommandRequest
                    {
                        Name = command,
                        Parameter = requestXml,
                        RequestType = string.Empty
                    }
                };

                // CancellationToken.None means this request cannot be cancelled from here.
                ImClientRequestTask imcTask = await _brokerRequestAgent
                .MakeRequestAsync(contractRequest, null, CancellationToken.None);

                if (imcTask == null)
                {
                    Logger.Error($"MakeRequestAsync: Null request task received!");
                    return null;
                }
                // Sending and receiving are separate steps: the first await returns a handle, and
                // awaiting its ResponseRetreivalTask gives the reply.
                BrokerResponseTask task = await imcTask.ResponseRetreivalTask;
                // The null-conditional chain returns null if any level of the response is missing.
                return task.Task?.ContractResponse?.Response?.Data;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception while MakeRequestAsync. ErrMsg: {ex.Message}");
            }
            return null;
        }
    }
}
