/*
 * Supplies the plugin's 16x16 icon list and maps the Icons enum to image indices in the host.
 * GetImageList adds the images in enum order, so each Icons value's ordinal is its position in the
 * list. ImageIndex resolves the plugin assembly once, caches it in the static field, and asks it
 * to translate that ordinal.
 */
using System.Drawing;
using System.Windows.Forms;
using Torritix.Toad.SmartGrid.Properties;
using Quest.Toad.ActionManagement;
using Quest.Toad.Plugin;
using Quest.Toad.Util;

namespace Torritix.Toad.Implementation
{
    class AssemblyExtension : IAssemblyExtension
    {
        public enum Icons
        {
            SmartGrid,
            TimerOn,
            TimerOFF
        }

        public static PluginAssembly pluginAssembly;

        public object GetIconsType()
        {
            return typeof(Icons);
        }

        public ImageList GetImageList()
        {
            ImageList list = new ImageList();
            list.ImageSize = new Size(16, 16);
            list.Images.Add(Resources.smartgrid16);
            list.Images.Add(Resources.timeron);
            list.Images.Add(Resources.timeroff);
            return list;
        }

        public static int ImageIndex(Icons icon)
        {
            if (pluginAssembly == null)
            {
                //Have to derive as there is no direct way to get from PluginManager..
                ActionEntry entry = ActionManager.GetActionByName("SmartGrid.CreateDocument");

                // If the module lists several assemblies, the last one in the loop is the one
                // kept.
                foreach (PluginAssembly assembly in entry.Module.AssemblyPaths)
                { pluginAssembly = assembly; }                
            }
            return pluginAssembly.GetImageIndex((int)icon);
        }
    }

}
