/*
 * Keeps a user-scoped list of Hardware entries in the .NET application settings, read and written
 * through the settings indexer; the getter hands back a new empty list whenever the stored value
 * is null.
 */
using System.Collections.Generic;
using System.Configuration;

namespace SystemTrayApp
{
    public class MyDeviceSettings : ApplicationSettingsBase
    {
        [UserScopedSetting()]
        [DefaultSettingValue("")]
        public List<Hardware> deviceList
        {
            get
            {
                List<Hardware> deviceList = (List<Hardware>)(this["hardwareList"]);
                if (deviceList == null)
                {
                    deviceList = new List<Hardware>();
                }
                   
                return deviceList;
            }
            set
            {
                this["hardwareList"] = value;
            }
        }
    }
}
