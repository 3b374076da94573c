using System;
using System.Collections.Generic;
using System.Windows.Markup;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// {local:SettingManager ActionMenu, dollarW}: a size of the split-screen UI, "dollarW" its width, "dollarH" its height
    /// </summary>
    public class SettingManager : MarkupExtension
    {
        private static readonly Dictionary<string, double> sizes = new Dictionary<string, double>()
        {
            { "ActionMenu.dollarW", 260 },
            { "ActionMenu.dollarH", 340 }
        };

        private readonly string key;

        public SettingManager(string element, string dimension)
        {
            // For example ("ActionMenu", "dollarW") gives "ActionMenu.dollarW", which resolves to
            // 260.
            key = element + "." + dimension;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A pair missing from sizes throws KeyNotFoundException when the markup loads.
            return sizes[key];
        }
    }
}
