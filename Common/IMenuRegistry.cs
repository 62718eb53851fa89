/*
 * Host-side registry through which a plugin adds a menu item with an ID and shortcut key.
 */
using System.Windows.Forms;

namespace Common {
    public interface IMenuRegistry {
        void RegisterMenuItem (string ParentMenuString, string MenuString, string MenuID, Keys shortCut, IProcessorPlugin plugin);
    }
}
