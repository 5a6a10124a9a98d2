/*
 * Event that carries which UserSetting changed. UserConfig raises it from Set and SetString once a
 * stored value actually differs.
 */
using Telreto.ObjectMapper;
using Telreto.ProjectD.Framework.Types;

namespace Telreto.ProjectD.Framework.Events
{    
    public class ConfigChanged : BaseEvent
    {
        public UserSetting SettingKey { get; private set; }
        public ConfigChanged(UserSetting settingKey)
        {
            this.SettingKey = settingKey;
        }
    }
}
