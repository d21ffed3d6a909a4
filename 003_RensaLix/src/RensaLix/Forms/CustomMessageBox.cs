using System.Windows.Forms;

namespace RensaLix.Forms
{
    /// <summary>
    /// The program's question box (SoundRecWindow asks on closing whether to save): the text and
    /// caption, with Yes/No buttons when yesNo is set, else OK; the answer as a DialogResult.
    /// </summary>
    public static class CustomMessageBox
    {
        public static DialogResult ShowCustomMessageBox(string text, string caption, bool yesNo)
        {
            return MessageBox.Show(text, caption, yesNo ? MessageBoxButtons.YesNo : MessageBoxButtons.OK, MessageBoxIcon.Question);
        }
    }
}
