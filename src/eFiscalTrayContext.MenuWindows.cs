/*
 * Tray icon and menu event handlers: a left click on the tray icon pops up the context menu at the
 * pointer, and each menu item opens a form. Meal, room and IKOF forms open as independent windows,
 * while the manual-entry and settings forms open modally and are disposed once closed.
 */
using System;
using System.Windows.Forms;
using eFiscal.Shared;
using eFiscalTray.Properties;

namespace eFiscalTray
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/4zc42wh1(v=vs.90).aspx
    /// http://msdn.microsoft.com/en-us/library/system.windows.forms.applicationcontext(v=vs.90).aspx
    /// </summary>
    internal partial class eFiscalTrayContext : ApplicationContext
    {
        #region Private methods

        private void TrayIcon_Click(object sender, EventArgs e)
        {
            // Only a mouse-raised Click carries the button; a Click with plain EventArgs (as Mono
            // raises it) opens nothing here, and the right button still opens the menu.
            if ((e as MouseEventArgs)?.Button == MouseButtons.Left)
            {
                // Cursor.Position is in screen coordinates, so the menu opens under the pointer.
                TrayIconContextMenu.Show(Cursor.Position.X, Cursor.Position.Y);
            }
        }

        #endregion

        private void RegisterMealsClick(object sender, EventArgs e)
        {
            // A new window is created on every click, so repeated clicks leave several copies
            // open; a form shown with Show is disposed by WinForms when the user closes it.
            RegisterMeal _RegisterMeal = new RegisterMeal();
            _RegisterMeal.Show();
        }

        private void ManualRoomEntry_Click(object sender, EventArgs e)
        {
            ManualRoomEntry _ManualRoomEntry = new ManualRoomEntry();
            _ManualRoomEntry.Show();
        }

        private void MenuItemGenerisiIKOF(object sender, EventArgs e)
        {
            GenerisiIKOF _GenerisiIKOF = new GenerisiIKOF();
            _GenerisiIKOF.Show();
        }

        private void ManualInvoiceItem_Click(object sender, EventArgs e)
        {
            // ShowDialog blocks until the form closes, and WinForms does not dispose modal forms
            // on close, so the using block releases it.
            using (var form = new ManuelniUnos())
                form.ShowDialog();
        }

        private void MenuItemPodesavanja(object sender, EventArgs e)
        {
            using (var form = new Podesavanja())
                form.ShowDialog();
        }
    }
}
