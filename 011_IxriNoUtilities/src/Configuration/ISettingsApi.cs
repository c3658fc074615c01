/*
 * Declares typed settings addressed by a path string, with get, set and delete, an explicit Save,
 * and an event for changed values.
 */
using System;

namespace IxriNo.Utilities.Configuration
{
    public interface ISettingsApi
    {
        event EventHandler<SettingEventArgs> SettingValueChanged;
        TSettingType GetSetting<TSettingType>(string settingPath, TSettingType defaultValue = default(TSettingType));
        /// <summary>
        /// Only this delegate overload takes a saveBack flag, and it defaults to true.
        /// </summary>
        TSettingType GetSetting<TSettingType>(string settingPath, Func<TSettingType> defaultValueDelegate, bool saveBack = true);
        void SetSetting<TSettingType>(string settingPath, TSettingType settingValue);
        void DeleteSetting(string settingPath);
        void Save();
    }
}
