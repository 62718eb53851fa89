/*
 * Contract for image-processing plugins: load with the app, register menus, run commands on a
 * Document, unload.
 */
using System.Windows.Forms;

namespace Common {
    public interface IProcessorPlugin {
        void Load(ImageProcessApp App);
        void Unload();
        void ProcessCommand(string commandName, Document doc);
        void RegisterMenu(IMenuRegistry registry);
    }
}
