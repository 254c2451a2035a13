/*
 * Passes a message box request straight to Windows Forms and returns the button the user pressed.
 */
using System.Windows.Forms;

namespace AutoOCRCSCL
{
    public static class MessageBoxEx
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
