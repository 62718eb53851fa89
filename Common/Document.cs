/*
 * Holds the current bitmap plus undo and redo lists of whole bitmaps. SetBitmap moves the outgoing
 * bitmap onto the undo list and disposes all redo entries. SetBitmapPreview swaps the image
 * without touching either list. Undo and Redo push the current bitmap onto one list and take the
 * newest entry from the other. Nothing is recorded until SetMaxUndoCount sets a positive limit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Common {
    public class Document {
        private Bitmap bitmap;
        private List<Bitmap> undoStack = new List<Bitmap>();
        private List<Bitmap> redoStack = new List<Bitmap>();

        private int maxUndoCount;

        public Document(string fileName) {
            // Copying into a new Bitmap lets the loaded Image be disposed at once, which releases
            // the file GDI+ keeps open for it.
            Image image = Image.FromFile(fileName);
            bitmap = new Bitmap(image);
            image.Dispose();
        }

        public Document() {
            bitmap = new Bitmap(1, 1);
        }

        private void Dispose() {
            bitmap.Dispose();
        }

        public void Save(string fileName) {
            bitmap.Save(fileName);
        }

        public Bitmap GetBitmap() {
            return bitmap;
        }

        public void SetMaxUndoCount(int n) {
            maxUndoCount = n;
        }

        public void SetBitmap(Bitmap bit) {
            // move bitmap into undoStack when setting new Bitmap
            if (maxUndoCount > 0) {
                // The trim runs before the add, so the list can reach maxUndoCount + 1 entries;
                // with a limit of 2 it holds 3 after the third edit.
                if (undoStack.Count > maxUndoCount) { // Clear an image if exceeds max 'Undo' count
                    undoStack[0].Dispose();
                    undoStack.RemoveAt(0);
                }
                undoStack.Add(bitmap);
                redoStack.ForEach(b => b.Dispose());
                redoStack.Clear();
            }

            bitmap = bit;
        }

        public void SetBitmapPreview(Bitmap bit) {
            // does not affect undoStack
            bitmap = bit;
        }

        public bool CanUndo () {
            return undoStack.Count != 0;
        }

        public bool CanRedo() {
            return redoStack.Count != 0;
        }

        public void Undo() {
            if (undoStack.Count != 0) {
                redoStack.Add(bitmap);

                bitmap = undoStack.Last();
                undoStack.RemoveAt(undoStack.Count - 1);
            }
        }

        public void Redo() {
            if (redoStack.Count != 0) {
                undoStack.Add(bitmap);

                bitmap = redoStack.Last();
                redoStack.RemoveAt(redoStack.Count - 1);
            }
        }
    }
}
