// Stand-in for the Office host's types (no registry serves the Office interop assemblies): the
// ribbon interfaces of Microsoft.Office.Core, and one plain application object that plays Word,
// Excel or PowerPoint with the object-model and event names the add-in calls. Its documents are
// files that it writes and reads itself; their custom XML parts travel inside the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }
}

namespace OfficeStub
{
    public delegate void DocumentEventHandler(object doc);

    public delegate void WindowEventHandler(object doc, object window);

    public delegate void BeforeSaveEventHandler(object doc, ref bool saveAsUi, ref bool cancel);

    public delegate void BeforeCloseEventHandler(object doc, ref bool cancel);

    public class WordBasic
    {
        public int IsAutosaveEvent { get; set; }
    }

    public class CustomXMLPart
    {
        private readonly List<CustomXMLPart> owner;

        internal CustomXMLPart(List<CustomXMLPart> owner, string xml)
        {
            this.owner = owner;
            XML = xml;
        }

        public string XML { get; private set; }

        public void Delete()
        {
            owner.Remove(this);
        }
    }

    public class CustomXMLParts : List<CustomXMLPart>
    {
        /// <summary>
        /// Stores any string as the part. Office's CustomXMLParts.Add fails on text that is not
        /// well-formed XML.
        /// </summary>
        public CustomXMLPart Add(string xml)
        {
            var part = new CustomXMLPart(this, xml);
            Add(part);
            return part;
        }
    }

    public class Document
    {
        private readonly Application application;

        internal Document(Application application, string fullName)
        {
            this.application = application;
            FullName = fullName;
            Saved = true;
            Text = string.Empty;
            CustomXMLParts = new CustomXMLParts();
        }

        public string FullName { get; private set; }

        public string Name { get { return Path.GetFileName(FullName); } }

        public bool Saved { get; set; }

        public string Text { get; set; }

        public CustomXMLParts CustomXMLParts { get; private set; }

        public void Save()
        {
            application.Save(this, FullName, false);
        }

        public void SaveAs(string fileName)
        {
            application.Save(this, fileName, false);
        }

        public void Activate()
        {
            application.Activate(this);
        }

        public void Close()
        {
            application.Close(this);
        }

        internal void Read()
        {
            var root = XElement.Load(FullName);
            Text = (string)root.Element("text");
            foreach (var part in root.Elements("part"))
            {
                CustomXMLParts.Add(part.Value);
            }
        }

        internal void Write(string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            new XElement("document", new XElement("text", Text), CustomXMLParts.Select(p => new XElement("part", p.XML))).Save(fileName);
            FullName = fileName;
            Saved = true;
        }
    }

    public class Documents : List<Document>
    {
        private readonly Application application;
        private int created;

        internal Documents(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// Raises no new-document event, unlike the hosts' NewDocument, NewWorkbook or
        /// NewPresentation.
        /// </summary>
        public Document Add()
        {
            var doc = new Document(application, "Document" + ++created);
            Add(doc);
            doc.Activate();
            return doc;
        }

        public Document Open(string fileName)
        {
            var doc = new Document(application, Path.GetFullPath(fileName));
            doc.Read();
            Add(doc);
            application.RaiseOpen(doc);
            doc.Activate();
            return doc;
        }
    }

    /// <summary>
    /// Word, Excel or PowerPoint by its kind ("Word2010", "Excel2007", ...): each host's own names
    /// for the document collection, the active document and the events stand side by side.
    /// </summary>
    public class Application
    {
        private Document active;

        public Application(string kind, string version)
        {
            Name = "Microsoft " + kind.Substring(0, kind.Length - 4);
            Caption = Name;
            Version = version;
            Documents = new Documents(this);
            WordBasic = new WordBasic();
        }

        /// <summary>
        /// Every open, save and close raises the event names of all three hosts, whatever the kind.
        /// Each of Word, Excel and PowerPoint offers only its own set.
        /// </summary>
        public event DocumentEventHandler DocumentOpen, WorkbookOpen, PresentationOpen;
        public event BeforeSaveEventHandler DocumentBeforeSave, WorkbookBeforeSave, PresentationBeforeSave;
        public event DocumentEventHandler WorkbookAfterSave, PresentationSave;
        public event BeforeCloseEventHandler DocumentBeforeClose, WorkbookBeforeClose, PresentationBeforeClose;
        public event DocumentEventHandler PresentationClose;
        public event Action DocumentChange;
        public event WindowEventHandler WindowActivate;

        public string Name { get; private set; }

        public string Version { get; private set; }

        public string Caption { get; set; }

        public WordBasic WordBasic { get; private set; }

        public Documents Documents { get; private set; }

        public Documents Workbooks { get { return Documents; } }

        public Documents Presentations { get { return Documents; } }

        public Document ActiveDocument { get { return active; } }

        public Document ActiveWorkbook { get { return active; } }

        public Document ActivePresentation { get { return active; } }

        internal void RaiseOpen(Document doc)
        {
            DocumentOpen?.Invoke(doc);
            WorkbookOpen?.Invoke(doc);
            PresentationOpen?.Invoke(doc);
        }

        /// <summary>
        /// Saves as the host does: the before-save handlers may cancel, saveAsUi tells a save
        /// through the Save As dialog.
        /// </summary>
        public void Save(Document doc, string fileName, bool saveAsUi)
        {
            var cancel = false;
            DocumentBeforeSave?.Invoke(doc, ref saveAsUi, ref cancel);
            WorkbookBeforeSave?.Invoke(doc, ref saveAsUi, ref cancel);
            PresentationBeforeSave?.Invoke(doc, ref saveAsUi, ref cancel);
            if (cancel)
            {
                return;
            }

            doc.Write(Path.GetFullPath(fileName));
            WorkbookAfterSave?.Invoke(doc);
            PresentationSave?.Invoke(doc);
        }

        internal void Activate(Document doc)
        {
            if (active != doc)
            {
                active = doc;
                // Passes null for the window, where the hosts pass the activated window object.
                WindowActivate?.Invoke(doc, null);
            }
        }

        /// <summary>
        /// Closes a modified document without asking, while the hosts first prompt to save changes.
        /// </summary>
        internal void Close(Document doc)
        {
            var cancel = false;
            DocumentBeforeClose?.Invoke(doc, ref cancel);
            WorkbookBeforeClose?.Invoke(doc, ref cancel);
            PresentationBeforeClose?.Invoke(doc, ref cancel);
            if (cancel)
            {
                return;
            }

            PresentationClose?.Invoke(doc);
            Documents.Remove(doc);
            if (active == doc)
            {
                active = null;
                Activate(Documents.LastOrDefault());
            }

            DocumentChange?.Invoke();
        }
    }
}
