/*
 * Builds a modal dialog whose controls stack top-down in one auto-sized panel. Callers add fields
 * or a list first, set Accept, then call Ask; Ask appends OK and Cancel last, so they sit below
 * the inputs, and blocks until the dialog closes. The returned controls stay readable after Ask,
 * until the form is disposed.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace LabArchivesControls.Forms
{
    /// <summary>
    /// A plain dialog of labelled text boxes or a list, with OK and Cancel. Accept runs on OK and
    /// keeps the dialog open when it returns false.
    /// </summary>
    public class InputForm : Form
    {
        private readonly FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };

        public InputForm(string caption)
        {
            Text = caption;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(panel);
            // The default accepts any OK press, so a caller that sets nothing gets a plain
            // confirmation.
            Accept = () => true;
        }

        public Func<bool> Accept { get; set; }

        public TextBox AddField(string label, string text, bool password = false)
        {
            panel.Controls.Add(new Label { Text = label, AutoSize = true });
            // Name is set to the label text, so two fields with the same label share a Name.
            var box = new TextBox { Name = label, Text = text, Width = 300, UseSystemPasswordChar = password };
            panel.Controls.Add(box);
            return box;
        }

        public ListBox AddList(string label, IList items, string displayMember)
        {
            panel.Controls.Add(new Label { Text = label, AutoSize = true });
            var list = new ListBox { Name = label, Width = 300, DisplayMember = displayMember };
            // The items are copied into an array, so later changes to the caller's list do not
            // show.
            list.Items.AddRange(new ArrayList(items).ToArray());
            panel.Controls.Add(list);
            return list;
        }

        public bool Ask()
        {
            var ok = new Button { Text = "OK" };
            // Cancel closes through its DialogResult; OK has none, so the form stays open until
            // Accept returns true.
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += (sender, e) =>
            {
                if (Accept())
                {
                    DialogResult = DialogResult.OK;
                }
            };
            panel.Controls.Add(ok);
            panel.Controls.Add(cancel);
            // Enter presses OK and so goes through Accept; Esc cancels.
            AcceptButton = ok;
            CancelButton = cancel;
            // Each call adds a new pair of buttons, so one call per form keeps a single OK and
            // Cancel.
            return ShowDialog() == DialogResult.OK;
        }
    }
}
