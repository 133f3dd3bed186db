// Stand-in for the Office host program (Office itself can't run here). It makes the application
// object of one of the six kinds, starts the add-in class of that kind as the host does, and plays
// the user: typed commands, the ribbon that the add-in's XML describes, and the add-in's dialogs,
// which it prints and answers from the same input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Shared.Ribbon;

namespace OfficeStub
{
    public class Host : IRibbonUI
    {
        private readonly Dictionary<string, string> shown = new Dictionary<string, string>();
        private readonly Timer timer = new Timer { Interval = 50 };
        private readonly XElement ui;
        private readonly TextReader input;
        private readonly TextWriter output;
        private bool clicking;

        /// <summary>
        /// Starts the host of the kind ("Word2010", "Excel2007", ...) in its version ("12.0" for
        /// 2007, "14.0" for 2010 when none is given), with the file already open when one is given.
        /// </summary>
        public Host(string kind, string version, string fileName, TextReader input, TextWriter output)
        {
            this.input = input;
            this.output = output;
            App = new Application(kind, version ?? (kind.EndsWith("2007") ? "12.0" : "14.0"));
            if (fileName != null)
            {
                App.Documents.Open(fileName);
            }

            var type = typeof(OfficeAddin).Assembly.GetType(kind + "LabArchives.Ribbon." + kind + "LabArchives", true);
            AddIn = (OfficeAddin)Activator.CreateInstance(type, App);
            ui = XElement.Parse(AddIn.GetCustomUI(App.Name));
            Call(ui, "onLoad", this);
            AddIn.AddInStartup();
            timer.Tick += (sender, e) => DriveDialog();
            timer.Start();
        }

        public Application App { get; private set; }

        public OfficeAddin AddIn { get; private set; }

        public void InvalidateControl(string ControlID)
        {
            shown.Remove(ControlID);
        }

        /// <summary>
        /// Runs the typed commands until quit or the end of the input.
        /// </summary>
        public void Play()
        {
            string line;
            while ((line = input.ReadLine()) != null && Run(line))
            {
            }

            timer.Stop();
        }

        public bool Run(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var arg = words.Length > 1 ? words[1] : null;
            var doc = App.ActiveDocument;
            try
            {
                switch (words[0])
                {
                    case "new":
                        App.Documents.Add();
                        break;
                    case "open":
                        App.Documents.Open(arg);
                        break;
                    case "edit":
                        doc.Text = arg;
                        doc.Saved = false;
                        break;
                    case "save":
                        var args = new object[] { new RibbonControl("FileSave"), false };
                        Call(Find("FileSave"), "onAction", args);
                        // A document that was never saved has only a plain name here, so save
                        // stops with an error. The hosts open the Save As dialog instead.
                        if (!Path.IsPathRooted(doc.FullName))
                        {
                            throw new InvalidOperationException("the document has no file yet: use saveas PATH");
                        }

                        if (!(bool)args[1])
                        {
                            App.Save(doc, doc.FullName, false);
                        }

                        break;
                    case "saveas":
                        App.Save(doc, arg, true);
                        break;
                    case "close":
                        doc.Close();
                        break;
                    case "activate":
                        App.Documents[int.Parse(arg) - 1].Activate();
                        break;
                    case "click":
                        Call(Find(arg), "onAction", new RibbonControl(arg));
                        break;
                    case "file":
                        Call(ui.Descendants().FirstOrDefault(e => e.Name.LocalName == "backstage"), "onShow", new object[] { null });
                        break;
                    case "ribbon":
                        foreach (var control in ui.Descendants().Where(e => e.Name.LocalName == "button" || e.Name.LocalName == "command"))
                        {
                            output.WriteLine(Show(control));
                        }

                        break;
                    case "quit":
                        AddIn.AddInShutdown();
                        return false;
                    default:
                        output.WriteLine("commands: new, open PATH, edit TEXT, save, saveas PATH, close, activate N, click CONTROL-ID, file, ribbon, quit");
                        break;
                }
            }
            catch (Exception exp)
            {
                output.WriteLine("error: " + (exp.InnerException ?? exp).Message);
            }

            doc = App.ActiveDocument;
            output.WriteLine("[{0}] {1}", App.Caption, doc == null ? "no document" : string.Format("{0} ({1} of {2}, {3}): {4}", doc.Name, App.Documents.IndexOf(doc) + 1, App.Documents.Count, doc.Saved ? "saved" : "modified", doc.Text));
            return true;
        }

        private XElement Find(string id)
        {
            return ui.Descendants().FirstOrDefault(e => (string)e.Attribute("id") == id || (string)e.Attribute("idMso") == id);
        }

        /// <summary>
        /// Calls the add-in's callback that the control's attribute names; null when it names none.
        /// </summary>
        private object Call(XElement control, string attribute, params object[] args)
        {
            var name = control == null ? null : (string)control.Attribute(attribute);
            return name == null ? null : AddIn.GetType().GetMethod(name).Invoke(AddIn, args);
        }

        /// <summary>
        /// The control as the ribbon shows it, read through its callbacks once and again after
        /// InvalidateControl.
        /// </summary>
        private string Show(XElement element)
        {
            var id = (string)element.Attribute("id") ?? (string)element.Attribute("idMso");
            if (!shown.ContainsKey(id))
            {
                var control = new RibbonControl(id);
                // A control with idMso and no label attribute or getLabel prints an empty label.
                // The hosts show the built-in command's own label. Only whether getImage returned
                // something is printed.
                shown[id] = string.Format(
                    "{0}: label={1} enabled={2} visible={3} image={4}",
                    id,
                    (string)element.Attribute("label") ?? Call(element, "getLabel", control),
                    Call(element, "getEnabled", control) ?? true,
                    Call(element, "getVisible", control) ?? true,
                    Call(element, "getImage", control) != null);
            }

            return shown[id];
        }

        /// <summary>
        /// Prints the dialog that the add-in shows and answers it from the input: "FIELD=VALUE"
        /// fills a text box or picks a list item, a button's text clicks it.
        /// </summary>
        private void DriveDialog()
        {
            var form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && f.DialogResult == DialogResult.None);
            if (form == null || clicking)
            {
                return;
            }

            var controls = All(form).ToList();
            var message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            output.WriteLine("dialog \"{0}\": {1}{2}", form.Text, message == null ? null : message.GetValue(form) + " ", string.Join(" ", controls.Select(Describe).Where(s => s != null)));
            var line = input.ReadLine();
            if (line == null)
            {
                form.Close();
                return;
            }

            var pair = line.Split(new[] { '=' }, 2);
            var button = controls.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", string.Empty) == line);
            var field = controls.FirstOrDefault(c => pair.Length == 2 && c.Name == pair[0]);
            if (button != null)
            {
                // Clicked from the message loop, so that a dialog the click shows is driven too.
                clicking = true;
                form.BeginInvoke(new Action(() =>
                {
                    clicking = false;
                    button.PerformClick();
                }));
            }
            else if (field is ListBox)
            {
                ((ListBox)field).SelectedIndex = ((ListBox)field).FindStringExact(pair[1]);
            }
            else if (field != null)
            {
                field.Text = pair[1];
            }
        }

        private static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private static string Describe(Control control)
        {
            var list = control as ListBox;
            if (list != null)
            {
                return string.Format("{0}: {1} |", list.Name, string.Join(", ", list.Items.Cast<object>().Select(list.GetItemText)));
            }

            if (control is TextBox)
            {
                return string.Format("{0}={1} |", control.Name, ((TextBox)control).UseSystemPasswordChar ? new string('*', control.Text.Length) : control.Text);
            }

            return control is Button ? "[" + control.Text.Replace("&", string.Empty) + "]" : null;
        }

        private class RibbonControl : IRibbonControl
        {
            public RibbonControl(string id)
            {
                Id = id;
            }

            public string Id { get; private set; }
        }

        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: OfficeHost KIND [VERSION [FILE]]   (KIND: Word2007, Word2010, Excel2007, Excel2010, PowerPoint2007, PowerPoint2010)");
                return;
            }

            new Host(args[0], args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null, Console.In, Console.Out).Play();
        }
    }
}
