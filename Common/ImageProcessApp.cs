/*
 * Shared app state handed to plugins: current document, its view and file name.
 */
namespace Common {
    public class ImageProcessApp {
        public Document CurrentDoc;
        public View ImageView;

        public string FileName = "";
    }
}
