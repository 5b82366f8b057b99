/*
 * Stand-in for the Windows registry. A key is a folder under <LocalApplicationData>/Registry, its
 * path the key path split at '\'; a value is a file in that folder named after the value, holding
 * the number as text. A missing folder gives no container, a missing file no value.
 */
using System;
using System.IO;
using Evritra.Modern.Utilities.Services.Wrappers.Settings;

namespace Evritra.Modern.Utilities.Services
{
    public class RegistrySystem
    {
        public IContainer LoadContainer(string keyPath)
        {
            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Registry",
                Path.Combine(keyPath.Split('\\', StringSplitOptions.RemoveEmptyEntries)));
            return Directory.Exists(folder) ? new FolderContainer(folder) : null;
        }

        private class FolderContainer : IContainer
        {
            private readonly string _folder;

            public FolderContainer(string folder)
            {
                _folder = folder;
            }

            public ContainerValue GetValue(string name)
            {
                var file = Path.Combine(_folder, name);
                return File.Exists(file) ? new ContainerValue(File.ReadAllText(file)) : null;
            }
        }
    }
}

namespace Evritra.Modern.Utilities.Services.Wrappers.Settings
{
    public interface IContainer
    {
        ContainerValue GetValue(string name);
    }

    public class ContainerValue
    {
        private readonly string _text;

        public ContainerValue(string text)
        {
            _text = text;
        }

        public int GetValueAsInt() => int.Parse(_text.Trim());
    }
}
