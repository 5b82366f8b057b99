/*
 * Plays the host's part and no more: loads the add-in through MEF for install and uninstall, and
 * calls the public services as the host's callers do.
 */
using Evritra.Modern.ImController.ImClient.Services;
using Evritra.Modern.Utilities.Services;
using Evritra.Vantage.Addin;
using Evritra.Vantage.Installer.Model;
using Evritra.Vantage.Installer.Services;
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Windows.ApplicationModel.AppService;

namespace Evritra.Vantage.Installer.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A missing first argument becomes null and falls to the usage text. So does a known
            // command with the wrong argument count, since each when guard must also hold.
            switch (args.Length > 0 ? args[0] : null)
            {
                case "install" when args.Length == 2:
                    LoadAddin().Install(args[1]);
                    return 0;
                case "uninstall":
                    // Registers the companion app's message service first, so the add-in's
                    // connection opens instead of getting AppUnavailable; the handler only prints
                    // the command it is sent.
                    AppServiceConnection.Services[("E046963F.EvritraCompanion_k1h2ywk1493x8", "MessageCenterService")] =
                        message => Console.WriteLine($"MessageCenterService received: Command={message["Command"]}");
                    LoadAddin().Uninstall();
                    return 0;
                case "set-preference" when args.Length == 2:
                    PreferencesManager.SetMessagingPreference(
                        Serializer.Deserialize<MessagingPreferenceSetRequest>(File.ReadAllText(args[1])));
                    return 0;
                case "request" when args.Length == 4:
                    // Registers args[1] as an echo contract whose reply is the command's
                    // parameter, so the payload comes back. .Result blocks until the reply
                    // arrives, and a null reply prints as (null).
                    BrokerRequestAgent.Contracts[args[1]] = command => command.Parameter;
                    Console.WriteLine(new ImcRequestAgent().MakeRequestAsync(args[1], args[2], args[3]).Result ?? "(null)");
                    return 0;
                case "locale":
                    Console.WriteLine(MachineInformationAgent.GetInstance().GetLocale());
                    return 0;
                default:
                    Console.Error.WriteLine("usage: install <previousVersion> | uninstall | set-preference <request.xml> | " +
                        "request <contract> <command> <payload> | locale");
                    return 2;
            }
        }

        /// <summary>
        /// Builds a MEF container over the assembly holding AddinInstaller and asks for the single
        /// IAddinInstallation export; MEF throws if there is none or more than one.
        /// </summary>
        private static IAddinInstallation LoadAddin()
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(AddinInstaller).Assembly));
            return container.GetExportedValue<IAddinInstallation>();
        }
    }
}
