/*
 * Holds a plugin's name and path, with icon and comm paths starting empty. The plugin instance
 * stays null until SetPluginInstance attaches one, which also clears the icon path.
 */
namespace UserCenter
{
    class PluginData
    {
        public string Name;
        public string Path;
        public string IconImagePath;
        public string CommPath;
        public BRIVERIAPluginInterface.IASUSPlugin Plugin;

        public PluginData(string name, string path)
        {
            this.Name = name;
            this.Path = path;
            this.IconImagePath = string.Empty;
            this.CommPath = string.Empty;
            this.Plugin = null;
        }

        public void SetPluginInstance(BRIVERIAPluginInterface.IASUSPlugin plugin)
        {
            this.IconImagePath = string.Empty;
            this.Plugin = plugin; 
        }
    }
}
