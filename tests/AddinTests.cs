using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using LabArchivesAPI;
using LabArchivesAPI.Domain.Enums;
using LabArchivesAPI.Domain.Office;
using LabArchivesAPI.Domain.Xml;
using LabArchivesAPI.Helpers;
using LabArchivesControls.Business;
using NotebookService;
using OfficeStub;
using WelveVio.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AddinTests
{
    /// <summary>
    /// Dialog answers that fill the login and password fields and press OK. Scripts place it after
    /// a Server= line, or after the click that opens the login dialog.
    /// </summary>
    private const string Alice = "Login or email=alice\nPassword=pw\nOK\n";
    /// <summary>
    /// The random GUID gives each test its own directory. xUnit builds a new class instance for
    /// every test, so no two tests share the same files.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "addin-tests", Guid.NewGuid().ToString("N"));
    /// <summary>
    /// A single writer collects everything the host prints during a test. Play empties it before
    /// each run, and Start does not.
    /// </summary>
    private readonly StringWriter output = new StringWriter();
    private Service service;
    private Host host;

    [Fact]
    public void StartRegistersTheOpenDocumentAndSubscribes()
    {
        // The host starts with a file that carries the entry metadata. The script prints the
        // ribbon once and then adds a plain document. That gives one buttonDetach listing, and the
        // final caption of an untracked document.
        Play("Word2010", "ribbon\nnew\n", File("a.docx", "e1"));
        Assert.Equal(new[] { true }, Shown("buttonDetach", "visible=True"));
        Assert.Contains("[" + Tracked("Microsoft Word") + "] a.docx", output.ToString());
        Assert.Equal("Microsoft Word", host.App.Caption);
    }

    [Fact]
    public void StartInTheOtherOfficeVersionIsRefusedAndLogged()
    {
        var log = new StringWriter();
        var listener = new TextWriterTraceListener(log);
        Trace.Listeners.Add(listener);
        // The kind is Word2010 but the version given is 12.0. The expected log line and the hidden
        // buttonDetach show that the add-in refused this combination.
        Play("Word2010", "ribbon\n", File("a.docx", "e1"), "12.0");
        Trace.Listeners.Remove(listener);
        listener.Flush();
        Assert.Contains("Word2010 Canceled startup for 12.0 Office version.", log.ToString());
        Assert.Equal(new[] { false }, Shown("buttonDetach", "visible=True"));
        Assert.Equal("Microsoft Word", host.App.Caption);
    }

    [Fact]
    public void RibbonShowsTheStateAndRereadsWhatIsInvalidated()
    {
        // Host caches each control's line until InvalidateControl. So the second listing can show
        // buttonDetach hidden only if the detach invalidated it.
        Play("Word2007", "edit x\nribbon\nclick buttonDetach\nYes\nribbon\n", File("a.docx", "e1"));
        Assert.Contains("FileSave: label= enabled=True visible=True image=False", output.ToString());
        Assert.Contains("buttonSave: label=Save to notebook enabled=True visible=True image=True", output.ToString());
        Assert.Contains("buttonRelogin: label=Log in enabled=True visible=True image=True", output.ToString());
        Assert.Equal(new[] { true, false }, Shown("buttonDetach", "visible=True"));

        // 2010 leaves it to the File menu's backstage.
        Play("PowerPoint2010", "ribbon\nclick buttonDetach\nYes\nribbon\nfile\nribbon\n", File("b.pptx", "e2"));
        Assert.Equal(new[] { false, false, false }, Shown("buttonSave", "enabled=True"));
        Assert.Equal(new[] { true, true, false }, Shown("buttonDetach", "visible=True"));
    }

    [Fact]
    public void DetachAsksThenRemovesTheMetadata()
    {
        // Dialog answers are read by DriveDialog, not Run, so only the two clicks print captions.
        // Answering No keeps the tracked caption, and Yes drops it together with the metadata.
        Play("Excel2010", "click buttonDetach\nNo\nclick buttonDetach\nYes\n", File("a.xlsx", "e1"));
        Assert.Contains(Resources.DetachDocument, output.ToString());
        Assert.Equal(new[] { Tracked("Microsoft Excel"), "Microsoft Excel" }, Captions());
        Assert.Null(XmlHelper.GetLabArchives(host.App.ActiveWorkbook));
    }

    [Theory]
    [InlineData("Word2010", "Microsoft Word")]
    [InlineData("Excel2007", "Microsoft Excel")]
    [InlineData("PowerPoint2010", "Microsoft PowerPoint")]
    public void OpenActivateAndCloseKeepTheCaption(string kind, string name)
    {
        // Trace of the six captions: open a (tracked), new (plain), activate 1 (tracked), activate
        // 2 (plain). The first close removes the active second document, so the last remaining
        // one, a, becomes active (tracked). The second close leaves no document (plain).
        Play(kind, "open " + File("a.docx", "e1") + "\nnew\nactivate 1\nactivate 2\nclose\nclose\n");
        Assert.Equal(new[] { Tracked(name), name, Tracked(name), name, Tracked(name), name }, Captions());
    }

    [Fact]
    public void ReloginLogsInAfterRefusalsThenLogsOut()
    {
        var server = StartService();
        // Port 1 on the loopback address refuses the connection, which brings the connection
        // error. The lone OK lines answer the message boxes that follow each refused login. The
        // second click on buttonRelogin logs out, so only the first of the two listings reads "Log
        // out".
        Play("Word2007", "click buttonRelogin\nServer=http://127.0.0.1:1/\n" + Alice + "OK\n" + server + "Password=bad\nOK\nOK\nPassword=pw\nOK\nribbon\nclick buttonRelogin\nribbon\n");
        Assert.Contains(Resources.ConnectionError, output.ToString());
        Assert.Contains(Resources.AuthenticationIncorrectUserInfo, output.ToString());
        Assert.Equal(new[] { true, false }, Shown("buttonRelogin", "label=Log out"));
    }

    [Fact]
    public void OpenBringsTheEntryIntoTheHostOnce()
    {
        var server = StartService();
        var user = new UserInfo { ServerAddress = service.Address, Login = "alice", Password = "pw" };
        // Both entries belong to alice. The listing asserted below holds notes.docx alone, so the
        // Word add-in does not offer sheet.xlsx.
        ServiceClient.Upload(user, "notes.docx", System.IO.File.ReadAllBytes(File("notes.docx", null)));
        ServiceClient.Upload(user, "sheet.xlsx", System.IO.File.ReadAllBytes(File("sheet.xlsx", null)));
        // The second open needs no Server or login answers. A single document afterwards shows
        // that opening the same entry again did not add a copy.
        Play("Word2010", "click buttonOpen\n" + server + Alice + "Entries=notes.docx\nOK\nclick buttonOpen\nEntries=notes.docx\nOK\n");
        Assert.Contains("Entries: notes.docx |", output.ToString());
        Assert.Single(host.App.Documents);
        Assert.Equal("text of notes.docx", host.App.ActiveDocument.Text);
        Assert.Equal(Tracked("Microsoft Word"), host.App.Caption);
    }

    [Fact]
    public void SaveAsUploadsANewEntryOrReplacesTheUsersOwn()
    {
        var server = StartService();
        // "a/b" is refused with the invalid-name message. "report" is then uploaded from the first
        // document. Saving the second document under the same name asks to overwrite, and Yes
        // replaces the entry with "second".
        Play("Word2010", "new\nedit first\nclick buttonSave\n" + server + Alice + "File name=a/b\nOK\nOK\nFile name=report\nOK\nOK\nnew\nedit second\nclick buttonSave\nFile name=report\nOK\nYes\nOK\n");
        Assert.Contains(Resources.SaveInvalidFileName, output.ToString());
        Assert.Contains(Resources.SaveOverwriteExistingFile, output.ToString());
        Assert.Equal("second", Content("report.docx"));
        Assert.Equal(Tracked("Microsoft Word"), host.App.Caption);
    }

    [Fact]
    public void PlainSaveSendsTheFileBackButSaveAsDialogDoesNot()
    {
        var server = StartService();
        // "second" reaches the service through the plain save command. "third" goes through
        // saveas, which passes saveAsUi as true, and the stored text stays "second".
        Play("Excel2010", "new\nedit first\nclick buttonSave\n" + server + Alice + "File name=book\nOK\nOK\nedit second\nsave\nedit third\nsaveas " + folder + "/copy.xlsx\n");
        Assert.Equal("second", Content("book.xlsx"));
    }

    [Fact]
    public void WordAutosaveAndReadOnlyEntryAreNotSent()
    {
        var server = StartService();
        // Start is used instead of Play so that the autosave flag is set before any command runs.
        // The button's upload of "first" still goes through, but the later plain save of
        // "autosaved" is flagged.
        Start("Word2010", "new\nedit first\nclick buttonSave\n" + server + Alice + "File name=report\nOK\nOK\nedit autosaved\nsave\n");
        host.App.WordBasic.IsAutosaveEvent = 1;
        host.Play();
        // This Play clears the output, so the count below covers only bob's run. In that run the
        // read-only notice appears twice: once after the open and once after the save, each
        // answered with OK.
        Play("Word2010", "click buttonOpen\n" + server + "Login or email=bob\nPassword=pw2\nOK\nEntries=report.docx\nOK\nOK\nedit mine\nsave\nOK\n");
        Assert.Equal(2, output.ToString().Split(new[] { Resources.ReadOnlyInfo }, StringSplitOptions.None).Length - 1);
        Assert.Equal("first", Content("report.docx"));
    }

    private void Start(string kind, string script, string file = null, string version = null)
    {
        host = new Host(kind, version, file, new StringReader(script), output);
    }

    private void Play(string kind, string script, string file = null, string version = null)
    {
        output.GetStringBuilder().Clear();
        Start(kind, script, file, version);
        host.Play();
    }

    /// <summary>
    /// A document file of the host stand-in, with the add-in's metadata when eId is given.
    /// </summary>
    private string File(string name, string eId)
    {
        // A separate Word2010 application writes the file. The file format does not depend on the
        // kind, so the same file serves Excel and PowerPoint tests too.
        var doc = new OfficeStub.Application("Word2010", "14.0").Documents.Add();
        doc.Text = "text of " + name;
        doc.SaveAs(Path.Combine(folder, name));
        if (eId != null)
        {
            // Tests that start with such a file expect the tracked caption.
            DocumentManager.AddOrUpdateCustomXmlAndSaveDocument(doc, new Entry { EId = eId }, null, ApplicationTypes.Word2010);
        }

        return doc.FullName;
    }

    private string StartService()
    {
        // Binding port 0 makes the OS pick a free port. The listener is stopped again so that the
        // Service can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The accounts match the logins the scripts type: alice with pw, and bob with pw2.
        service = new Service(port, new[] { "alice:pw", "bob:pw2" });
        // This is returned as the answer line for the dialog's Server field.
        return "Server=" + service.Address + "\n";
    }

    private string Content(string fileName)
    {
        var user = new UserInfo { ServerAddress = service.Address, Login = "alice", Password = "pw" };
        // Single throws unless alice has exactly one entry with that file name.
        var entry = ServiceClient.GetEntries(user).Single(e => e.FileName == fileName);
        // The downloaded bytes are an OfficeStub document file. The saved text is read from its
        // text element.
        return (string)XElement.Load(new MemoryStream(ServiceClient.Download(user, entry))).Element("text");
    }

    private static string Tracked(string caption)
    {
        return string.Format(Resources.ApplicationCaption, caption);
    }

    /// <summary>
    /// For each time the ribbon showed the control, whether it showed the state.
    /// </summary>
    private bool[] Shown(string id, string state)
    {
        // Matches the lines that Host.Show prints as "id: label=...". One result per ribbon
        // listing, in order.
        return output.ToString().Split('\n').Where(l => l.StartsWith(id + ":")).Select(l => l.Contains(state)).ToArray();
    }

    /// <summary>
    /// The host caption after each command.
    /// </summary>
    private string[] Captions()
    {
        // Each Run ends by printing "[caption] ...". Dialog lines start with "dialog", so a button
        // shown as [OK] inside them is not counted.
        return output.ToString().Split('\n').Where(l => l.StartsWith("[")).Select(l => l.Substring(1, l.IndexOf(']') - 1)).ToArray();
    }
}
