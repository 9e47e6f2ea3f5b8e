/*
 * Remembers the size and position of each form by name: it keeps them in two in-memory
 * dictionaries and writes every save through to the per-user registry key "Windows". Each value
 * packs two 16-bit numbers into one int, low half width or left and high half height or top. A
 * value of 0 means the form was maximized, and -1 is the default when no registry value exists.
 * Loads read from the cache first, then from the registry, and store the value read in the cache.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using TalreRix.SharedLocalBLL;

namespace TalreRix.GuiTool.Utils
{
    /// <summary>
    /// Сохранение позиций и размеров формы в реестре пользователя
    /// </summary>
    class SizeSaver
    {
        Dictionary<string, int> _Sizes;
        Dictionary<string, int> _Locations;

        private Dictionary<string, int> Sizes
        {
            get
            {
                if (_Sizes == null)
                    _Sizes = new Dictionary<string, int>();

                return  _Sizes;
            }
        }

        private Dictionary<string, int> Locations
        {
            get
            {
                if (_Locations == null)
                    _Locations = new Dictionary<string, int>();

                return _Locations;
            }
        }

        /// <summary>
        /// The single shared instance is created on first access to Instance.
        /// </summary>
        static SizeSaver Self;

        readonly string KeyName = "Windows";

        private SizeSaver()
        {
        }

        public static SizeSaver Instance
        {
            get 
            {
                if (Self == null)
                    Self = new SizeSaver();

                return Self; 
            }
        }

        public void SaveSize(Form form, string name)
        {
            int value;

            if (form.WindowState == FormWindowState.Maximized)
                value = 0;
            else
            {
                var size = form.Size;
                // An 800×600 window is stored as 800 + (600 << 16) = 39322400.
                value = size.Width + (form.Size.Height << 16);
            }
            SaveValue(name, value, Sizes);
        }

        public void LoadSize(Form form, string name)
        {
            var value = GetValue(name, Sizes);
            
            // A missing registry value gives -1, and any negative value leaves the form as it is.
            if (value < 0)
                return;
            
            if (value == 0)
            {
                // The maximized state is restored only on forms that have a maximize box.
                if (!form.MaximizeBox)
                    return;

                form.WindowState = FormWindowState.Maximized;
            }
            else
            {
                // Reverses SaveSize: 39322400 & 0xFFFF gives 800 and 39322400 >> 16 gives 600.
                int width = value & 0xFFFF;
                int height = value >> 16;
                form.Size = new System.Drawing.Size(width, height);
            }

            if (Sizes.ContainsKey(name))
                Sizes[name] = value;
            else
                Sizes.Add(name, value);
        }

        public bool LoadLocation(Form form, string name)
        {
            var value = GetValue(name, Locations);

            // A missing value (-1) and a saved maximized state (0) both restore nothing and return
            // false, so the caller can place the form itself.
            if (value == -1 || value == 0)
                return false;

            // The cast to short restores negative X positions, as on monitors left of the primary
            // one. For example, left -100 and top 50 save as 65436 | 3276800 = 3342236, which
            // reads back as (short)65436 = -100 and 3342236 >> 16 = 50.
            int left = unchecked((short)(value & 0xFFFF));
            int top = value >> 16;
            form.Location = new System.Drawing.Point(left, top);

            if (Locations.ContainsKey(name))
                Locations[name] = value;
            else
                Locations.Add(name, value);

            return true;
        }

        public void SaveLocation(Form form, string name)
        {
            int value;
            if (form.WindowState == FormWindowState.Maximized)
                value = 0;
            else
                value = (form.Left & 0xFFFF) | (form.Top << 16);

            SaveValue(name, value, Locations);
        }

        private int GetValue(string name, Dictionary<string, int> dictionary)
        {
            if (dictionary.ContainsKey(name))
                return dictionary[name];

            // The registry is read only when the name is not already cached. The value read is not
            // cached here; LoadSize and LoadLocation do that.
            using (var key = RegistryWorker.Instance.GetRegistryKeyForUser(KeyName))
                return RegistryWorker.Instance.GetInt(key, name, -1);
        }

        private void SaveValue(string name, int value, Dictionary<string, int> dictionary)
        {
            if (dictionary.ContainsKey(name))
                dictionary[name] = value;
            else
                dictionary.Add(name, value);

            RegistryWorker.Instance.SetValue(name, KeyName, value);
        }
    }
}
