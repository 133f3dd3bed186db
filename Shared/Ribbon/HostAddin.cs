/*
 * Stores the Application object passed to the constructor, exposes it through the Application
 * override, and wires that host's events to OfficeAddin's handlers. Which events are used depends
 * on ApplicationType: Word's Document events, Excel's Workbook events, and otherwise PowerPoint's
 * Presentation events, all typed with OfficeStub delegates. Window activation is hooked for every
 * host. Where a host lacks an event that another has, a local adapter calls the shared handlers in
 * its place.
 */
using LabArchivesAPI.Helpers;
using OfficeStub;

namespace Shared.Ribbon
{
    /// <summary>
    /// What the six start classes share: the host's Application object that the host hands in,
    /// and the subscription to that host's events.
    /// </summary>
    public abstract class HostAddin : OfficeAddin
    {
        private readonly dynamic application;

        protected HostAddin(object application)
        {
            this.application = application;
        }

        protected override dynamic Application
        {
            get { return application; }
        }

        protected override void SubscribeToEvents()
        {
            var app = Application;
            // WindowActivate drops the window argument; only the document goes on.
            app.WindowActivate += new WindowEventHandler(WindowActivate);
            if (CheckingHelper.IsWord(ApplicationType))
            {
                app.DocumentOpen += new DocumentEventHandler(AppDocumentOpen);
                app.DocumentBeforeSave += new BeforeSaveEventHandler(BeforeSave);
                app.DocumentBeforeClose += new BeforeCloseEventHandler(AppDocumentBeforeClose);
                // Word has no close event: DocumentChange follows a close.
                app.DocumentChange += new System.Action(DocumentChange);
            }
            else if (CheckingHelper.IsExcel(ApplicationType))
            {
                app.WorkbookOpen += new DocumentEventHandler(AppDocumentOpen);
                app.WorkbookBeforeSave += new BeforeSaveEventHandler(BeforeSave);
                // No separate Excel close event is hooked; WorkbookBeforeClose runs both close
                // handlers.
                app.WorkbookBeforeClose += new BeforeCloseEventHandler(WorkbookBeforeClose);
                app.WorkbookAfterSave += new DocumentEventHandler(AppDocumentAfterSave);
            }
            else
            {
                // The else covers every type that is neither Word nor Excel, None included.
                app.PresentationOpen += new DocumentEventHandler(AppDocumentOpen);
                app.PresentationBeforeSave += new BeforeSaveEventHandler(BeforeSave);
                app.PresentationBeforeClose += new BeforeCloseEventHandler(AppDocumentBeforeClose);
                app.PresentationClose += new DocumentEventHandler(AppDocumentClose);
                app.PresentationSave += new DocumentEventHandler(AppDocumentAfterSave);
            }
        }

        private void WindowActivate(object doc, object window)
        {
            AppWindowActivate(doc);
        }

        private void BeforeSave(object doc, ref bool saveAsUi, ref bool cancel)
        {
            // A Word save for which IsAutoSaveOnlyForWord is true passes to the host untouched.
            if (CheckingHelper.IsWord(ApplicationType) && IsAutoSaveOnlyForWord())
            {
                return;
            }

            // saveAsUi is passed on by value, so only cancel can change for the host.
            AppDocumentBeforeSave(doc, saveAsUi, ref cancel);
        }

        private void WorkbookBeforeClose(object doc, ref bool cancel)
        {
            AppDocumentBeforeClose(doc, ref cancel);
            // Runs right after the before-close handler, in place of a close event.
            AppDocumentClose(doc);
        }

        private void DocumentChange()
        {
            // Entries are resynced before the now-active document is handled, so that handler sees
            // the open documents as they are after the change.
            SyncAppEntries();
            AppWindowActivate(ActiveDocument);
        }
    }
}
