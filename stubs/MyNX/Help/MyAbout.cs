// Replacement of the MyNX helper library: the About box, a WinForms dialog showing the product's title.
using System.Windows.Forms;

namespace MyNX.Help
{
    public static class MyAbout
    {
        /// <summary>Shows the title in a modal About box until the user presses OK; the second argument is false at every call.</summary>
        public static void MyAboutShow(string title, bool flag)
        {
            using (var form = new Form { Text = "About", FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
            {
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(new Label { Text = title, Dock = DockStyle.Fill });
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                form.ShowDialog();
            }
        }
    }
}
