using System;
using System.Globalization;
using System.Threading.Tasks;
using Evritra.Modern.ImController.ImClient.Services;
using Evritra.Vantage.Installer.Services;
using Xunit;

namespace Evritra.Vantage.Installer.Tests
{
    public class ServicesTests
    {
        [Fact]
        public async Task A_served_contract_gets_the_command_and_its_reply_comes_back()
        {
            BrokerRequestAgent.Contracts["Evritra.Test.Echo"] = command => $"{command.Name}:{command.Parameter}";

            // The echo plug-in joins the command name and parameter, so Get and <Request /> come
            // back as Get:<Request />.
            var reply = await new ImcRequestAgent().MakeRequestAsync("Evritra.Test.Echo", "Get", "<Request />");

            Assert.Equal("Get:<Request />", reply);
        }

        [Fact]
        public async Task An_unknown_contract_or_a_failing_plugin_gives_null()
        {
            BrokerRequestAgent.Contracts["Evritra.Test.Broken"] = command => throw new InvalidOperationException("broken");
            var agent = new ImcRequestAgent();

            Assert.Null(await agent.MakeRequestAsync("Evritra.Test.Unknown", "Get", "<Request />"));
            // An unknown contract gets no request task from the broker, and the throwing plug-in
            // faults its reply task; both give null, not an exception.
            Assert.Null(await agent.MakeRequestAsync("Evritra.Test.Broken", "Get", "<Request />"));
        }

        [Fact]
        public void GetLocale_gives_the_current_culture()
        {
            var previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                Assert.Equal("fr-FR", MachineInformationAgent.GetInstance().GetLocale());
            }
            finally
            {
                // Restores the culture even when the assertion fails.
                CultureInfo.CurrentCulture = previous;
            }
        }
    }
}
