using System.Windows.Forms;

namespace EldaNix
{
    public class CommonUI
    {
        /// <summary>
        /// Shows the cursor over the application while a command runs.
        /// </summary>
        public static void SetCursor(Cursor cursor, bool wait)
        {
            Application.UseWaitCursor = wait;
            Cursor.Current = cursor;
        }
    }
}
