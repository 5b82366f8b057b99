/*
 * Stand-in for the host application's add-in contract: the host finds an export of this type and
 * calls Install on upgrade and Uninstall on removal.
 */
namespace Evritra.Vantage.Addin
{
    public interface IAddinInstallation
    {
        void Install(string previousVersion);

        void Uninstall();
    }
}
