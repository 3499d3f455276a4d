using System;
using System.Linq;
using BepInEx.Configuration;
// ReSharper disable All

#pragma warning disable 1591

/// <summary>
///     Sets default values for attributes that are used in ConfigManager's GUI.
///     See https://github.com/BepInEx/BepInEx.ConfigurationManager for more info.
/// </summary>
public sealed class ConfigurationManagerAttributes
{
    /// <summary>
    ///     Optional order value for entry and category, used to sort them on the ConfigManager UI. By default alphabetical.
    ///     Entries without order specified are listed first then sort by ConfigFile/Category/Entry.
    /// </summary>
    public int? Order;

    /// <summary>
    ///     Whether this setting is shown in the Configuration Manager UI at all.
    /// </summary>
    public bool? Browsable;

    /// <summary>
    ///     Only allow showing the value, not editing it.
    /// </summary>
    public bool? ReadOnly;

    /// <summary>
    ///     Optional replacement category for the setting, which replaces the category header in the ConfigManager.
    ///     By default, the settings category from ConfigFile is used.
    /// </summary>
    public string Category;

    /// <summary>
    ///     Optional replacement name for the setting. By default, the setting name from ConfigFile is used with spaces added.
    /// </summary>
    public string DispName;

    /// <summary>
    ///     Optional description for the setting that appears as a tooltip over it. By default, the description comment from
    ///     ConfigFile is used.
    /// </summary>
    public string Description;

    /// <summary>
    ///     Marks the setting as advanced.
    /// </summary>
    public bool? IsAdvanced;

    /// <summary>
    ///     Format an integer setting as a percentage on the UI slider.
    /// </summary>
    public bool? ShowRangeAsPercent;

    /// <summary>
    ///     Optional custom UI drawer for the setting. Null by default.
    /// </summary>
    public Action<ConfigEntryBase> CustomDrawer;

    /// <summary>
    ///     Hides the default button from being displayed in the config manager
    /// </summary>
    public bool? HideDefaultButton;

    /// <summary>
    ///     Hides the setting name from being displayed in the config manager
    /// </summary>
    public bool? HideSettingName;
}
