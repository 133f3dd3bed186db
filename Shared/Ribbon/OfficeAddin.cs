/*
 * Base class for the Office ribbon add-ins. It tracks which open Office documents are linked to
 * LabArchives entries and reaches Word, Excel and PowerPoint through late-bound dynamic calls. The
 * concrete subclass's type name selects the application type, and that type picks which collection
 * and active-document members are read from Application. Linked entries live in
 * AllOpenedDocuments, matched by the EId in each document's LabArchives XML. They are added or
 * replaced through ActiveEntry, removed on close or detach, and pruned by SyncAppEntries.
 * AddInStartup checks the host version, registers the document already active, and then calls the
 * subclass's SubscribeToEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using LabArchivesAPI.Domain.Enums;
using LabArchivesAPI.Domain.Office;
using LabArchivesAPI.Domain.Xml;
using LabArchivesAPI.Helpers;

namespace Shared.Ribbon
{
    [ComVisible(true)]
    public abstract partial class OfficeAddin : IRibbonExtensibility
    {
        #region Properties

        /// <summary>
        /// Holds entries for open documents that carry an EId. AddOrUpdateAppEntry replaces a
        /// matching entry instead of adding a second one, and AddInShutdown empties the list.
        /// </summary>
        protected List<Entry> AllOpenedDocuments { get; set; }

        /// <summary>
        /// Set in RibbonLoad and null until then; while it is null, InvalidateRibbonControl does
        /// nothing.
        /// </summary>
        protected IRibbonUI RibbonUi { get; set; }

        protected abstract dynamic Application { get; }

        /// <summary>
        /// Shared flags such as IsFileSave, IsBeforeClose and IsSilentOpen, created once in the
        /// constructor and passed into DocumentManager calls.
        /// </summary>
        protected LA_AppContext AppContext { get; set; }

        /// <summary>
        /// The host application's name, captured in RibbonLoad and restored as the window caption
        /// when the last tracked entry closes.
        /// </summary>
        protected string DefaultCaption { get; set; }

        protected bool Is2007 { get { return CheckingHelper.Is2007(ApplicationType); } }

        protected bool Is2010 { get { return CheckingHelper.Is2010(ApplicationType); } }

        /// <summary>
        /// Write-only: assigning stores the entry through AddOrUpdateAppEntry, so a null entry or
        /// one without an EId is silently ignored.
        /// </summary>
        protected Entry ActiveEntry { set { AddOrUpdateAppEntry(value); } }

        /// <summary>
        /// Returns null when no documents are open, when the type maps to None, or when the COM
        /// call throws; the error is logged.
        /// </summary>
        protected dynamic ActiveDocument
        {
            get
            {
                dynamic document = null;

                try
                {
                    // A null Documents throws here and lands in the catch, so the result is null.
                    if (Documents.Count <= 0)
                    {
                        return null;
                    }

                    var appType = GetDocumentApplicationType();
                    if (CheckingHelper.IsWord(appType))
                    {
                        document = Application.ActiveDocument;
                    }
                    else if (CheckingHelper.IsExcel(appType))
                    {
                        document = Application.ActiveWorkbook;
                    }
                    else if (CheckingHelper.IsPowerPoint(appType))
                    {
                        document = Application.ActivePresentation;
                    }
                }
                catch (Exception exp)
                {
                    LogHelper.CurrentLog.WriteError(exp, false);
                }

                return document;
            }
        }

        /// <summary>
        /// Recomputed from the runtime type name on every read.
        /// </summary>
        protected ApplicationTypes ApplicationType { get { return GetDocumentApplicationType(); } }

        /// <summary>
        /// Word exposes Documents, Excel Workbooks and PowerPoint Presentations; for None the
        /// result stays null.
        /// </summary>
        protected dynamic Documents
        {
            get
            {
                dynamic items = null;

                try
                {
                    var appType = GetDocumentApplicationType();
                    if (CheckingHelper.IsWord(appType))
                    {
                        items = Application.Documents;
                    }
                    else if (CheckingHelper.IsExcel(appType))
                    {
                        items = Application.Workbooks;
                    }
                    else if (CheckingHelper.IsPowerPoint(appType))
                    {
                        items = Application.Presentations;
                    }
                }
                catch (Exception exp)
                {
                    LogHelper.CurrentLog.WriteError(exp, false);
                }

                return items;
            }
        }

        #endregion

        #region Methods

        protected abstract void SubscribeToEvents();

        /// <summary>
        /// Finds the tracked entry whose EId matches the LabArchives XML embedded in the document.
        /// Returns null for a null document, a document without that XML or EId, no match, or any
        /// error.
        /// </summary>
        protected Entry GetActiveAppEntry(dynamic activeDocument)
        {
            Entry currAppEntry = null;

            try
            {
                if (CheckingHelper.IsNotNull(activeDocument))
                {
                    LabArchives labArchives = XmlHelper.GetLabArchives(activeDocument);
                    if (CheckingHelper.IsNotNull(labArchives) && CheckingHelper.IsNotNullOrEmpty(labArchives.EId))
                    {
                        currAppEntry = AllOpenedDocuments.FirstOrDefault(c => CheckingHelper.Equals(c, labArchives.EId));
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.CurrentLog.WriteError(exp, false);
            }

            return currAppEntry;
        }

        /// <summary>
        /// Maps the concrete subclass's full type name to ApplicationTypes. Any other name yields
        /// None, which leaves Documents and ActiveDocument null.
        /// </summary>
        protected ApplicationTypes GetDocumentApplicationType()
        {
            var type = GetType().ToString();
            var appType = ApplicationTypes.None;

            switch (type)
            {
                case "Excel2010LabArchives.Ribbon.Excel2010LabArchives":
                    {
                        appType = ApplicationTypes.Excel2010;
                        break;
                    }

                case "Word2010LabArchives.Ribbon.Word2010LabArchives":
                    {
                        appType = ApplicationTypes.Word2010;
                        break;
                    }
                case "PowerPoint2010LabArchives.Ribbon.PowerPoint2010LabArchives":
                    {
                        appType = ApplicationTypes.PowerPoint2010;
                        break;
                    }
                case "Word2007LabArchives.Ribbon.Word2007LabArchives":
                    {
                        appType = ApplicationTypes.Word2007;
                        break;
                    }
                case "Excel2007LabArchives.Ribbon.Excel2007LabArchives":
                    {
                        appType = ApplicationTypes.Exel2007;
                        break;
                    }
                case "PowerPoint2007LabArchives.Ribbon.PowerPoint2007LabArchives":
                    {
                        appType = ApplicationTypes.PowerPoint2007;
                        break;
                    }
            }

            return appType;
        }

        /// <summary>
        /// Never returns null: an untracked document gets a fresh Entry without an EId.
        /// </summary>
        protected Entry GetActiveAppEntryOrCreateNewIfNull(dynamic doc)
        {
            return GetActiveAppEntry(doc) ?? new Entry();
        }

        protected bool IsAutoSaveOnlyForWord()
        {
            var autoSave = false;

            if (CheckingHelper.IsNotNull(Application))
            {
                // WordBasic is reached through Application. Its IsAutosaveEvent property is read
                // by late-bound reflection, and the parsed value 1 means autosave.
                var wordObj = Application.WordBasic;
                var isAutosaveEvent = wordObj.GetType().InvokeMember("IsAutosaveEvent", BindingFlags.GetProperty, null, wordObj, null);
                autoSave = (int.Parse(isAutosaveEvent.ToString()) == 1);
            }

            return autoSave;
        }

        /// <summary>
        /// Only ever turns IsFileSave on. If the flag is already true nothing changes, and a
        /// save-as dialog save (saveAsUi true) leaves a false flag false. For example, false with
        /// saveAsUi false becomes true.
        /// </summary>
        protected void SetIsFileSave(LA_AppContext appContext, bool saveAsUi = false)
        {
            if (appContext.IsFileSave)
            {
                return;
            }

            if (!saveAsUi)
            {
                appContext.IsFileSave = true;
            }
        }

        public void AddInStartup()
        {
            var cancelStartup = false;
            string version = Application.Version;

            // The host version must match the build this subclass targets: 14.0 pairs with the
            // 2010 types and 12.0 with 2007. A mismatch is logged, and both the open handling and
            // the event subscription are skipped.
            if (version.Equals("14.0") && !Is2010)
            {
                cancelStartup = true;
            }

            if (version.Equals("12.0") && !Is2007)
            {
                cancelStartup = true;
            }

            if (cancelStartup)
            {
                LogHelper.CurrentLog.WriteError(new Exception(string.Format("{0} Canceled startup for {1} Office version.", ApplicationType, version)), false);
                return;
            }

            // Handles the document already active at load before SubscribeToEvents wires the
            // handlers for later documents.
            AppDocumentOpen(ActiveDocument);
            SubscribeToEvents();
        }

        public void AddInShutdown()
        {
            AllOpenedDocuments.Clear();
        }

        /// <summary>
        /// Replaces an existing entry with the same EId in place, keeping its position, or appends
        /// a new one. A null entry or null EId is dropped, and errors are logged rather than
        /// thrown.
        /// </summary>
        protected void AddOrUpdateAppEntry(Entry appEntry)
        {
            try
            {
                if (CheckingHelper.IsNull(appEntry))
                {
                    return;
                }

                if (CheckingHelper.IsNull(appEntry.EId))
                {
                    return;
                }

                var currAppEntry = AllOpenedDocuments.FirstOrDefault(c => CheckingHelper.Equals(c, appEntry.EId));
                if (CheckingHelper.IsNotNull(currAppEntry) && CheckingHelper.IsNotNull(currAppEntry.EId))
                {
                    AllOpenedDocuments[AllOpenedDocuments.IndexOf(currAppEntry)] = appEntry;
                }
                else
                {
                    AllOpenedDocuments.Add(appEntry);
                }
            }
            catch (Exception exp)
            {
                LogHelper.CurrentLog.WriteError(exp, false);
            }
        }

        /// <summary>
        /// Removes the tracked entry that matches the document's embedded EId. A document without
        /// LabArchives XML or an EId leaves the list unchanged.
        /// </summary>
        protected void CloseAppEntry(dynamic activeDocument)
        {
            try
            {
                if (CheckingHelper.IsNotNull(activeDocument))
                {
                    LabArchives labArchives = XmlHelper.GetLabArchives(activeDocument);

                    if (CheckingHelper.IsNotNull(labArchives) && CheckingHelper.IsNotNullOrEmpty(labArchives.EId))
                    {
                        var currAppEntry = AllOpenedDocuments.FirstOrDefault(c => CheckingHelper.Equals(c, labArchives.EId));
                        AllOpenedDocuments.Remove(currAppEntry);
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.CurrentLog.WriteError(exp, false);
            }
        }

        /// <summary>
        /// Drops every tracked entry whose EId no longer appears in the LabArchives XML of any open
        /// document. Every open document is scanned for each entry, so 3 entries and 4 documents
        /// can mean up to 12 XML reads.
        /// </summary>
        protected void SyncAppEntries()
        {
            AllOpenedDocuments.RemoveAll(item =>
            {
                foreach (var doc in Documents)
                {
                    LabArchives labArchives = XmlHelper.GetLabArchives(doc);

                    if (CheckingHelper.IsNotNull(labArchives) && CheckingHelper.IsNotNullOrEmpty(labArchives.EId) && Equals(item.EId, labArchives.EId))
                    {
                        return false;
                    }
                }

                return true;
            });
        }

        /// <summary>
        /// конструктор отвечает за начальную инициализацию необходимых свойств
        /// </summary>
        protected OfficeAddin()
        {
            AppContext = new LA_AppContext();

            AllOpenedDocuments = new List<Entry>();

            // Replaces the process-wide protocol setting with TLS 1.2 alone, so later web requests
            // in this process use it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        #endregion
    }
}
