using Microsoft.Win32;

namespace AddinExpress.AddIns.xlFindBrokenLinks
{
    /// <summary>
    /// The add-in's settings under its key in HKEY_CURRENT_USER.
    /// </summary>
    internal class adxRegistry
    {
        private readonly string keyName;

        public adxRegistry(string AKeyName)
        {
            keyName = AKeyName;
        }

        // True until the first start has been recorded.
        public bool FirstStart
        {
            get { return ReadBool("FirstStart", true); }
            set { WriteBool("FirstStart", value); }
        }

        // The "Broken only" check box of the pane.
        public bool chEdit1
        {
            get { return ReadBool("chEdit1", false); }
            set { WriteBool("chEdit1", value); }
        }

        private bool ReadBool(string name, bool defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName))
            {
                object value = key == null ? null : key.GetValue(name);
                return value == null ? defaultValue : (int)value != 0;
            }
        }

        private void WriteBool(string name, bool value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyName))
            {
                key.SetValue(name, value ? 1 : 0, RegistryValueKind.DWord);
            }
        }
    }
}
