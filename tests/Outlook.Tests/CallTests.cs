/*
 * Drives the add-in's command bar against a running tray client, then checks the telephony
 * server's printed lines, the redial list, the call pop-up and the Outlook journal. The Tray class
 * fixture keeps one TrayClientProcess for both tests. Each test first takes the server's
 * LineCount, so WaitForLine matches only lines caused by its own actions. UI objects are touched
 * only through o.Ui, which runs on the add-in's UI thread. o.WaitFor polls there because the
 * add-in reacts to server events asynchronously.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Cyteren.MS.Outlook.CallHandling;
using Cyteren.MS.Outlook.CommonOutlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Core;
using Xunit;

/// <summary>Calls through the tray client (005) logged in to the telephony stand-in.</summary>
[Collection("Outlook")]
public class CallTests : IClassFixture<CallTests.Tray>
{
    private readonly OutlookFixture o;
    private readonly TrayClientProcess tray;

    /// <summary>One tray client for these tests, so that the add-in stays attached to it.</summary>
    public sealed class Tray : IDisposable
    {
        /// <summary>
        /// Started when xUnit builds the class fixture, once for all tests of this class, and ended
        /// in Dispose after the last one.
        /// </summary>
        public readonly TrayClientProcess Process = new TrayClientProcess();
        public void Dispose() { Process.Dispose(); }
    }

    /// <summary>
    /// OutlookFixture comes from the "Outlook" collection and is shared with other test classes,
    /// while Tray belongs to this class alone.
    /// </summary>
    public CallTests(OutlookFixture fixture, Tray tray) { o = fixture; this.tray = tray.Process; }

    [Fact]
    public void ATypedNumberIsNormalisedDialledAndRecordedForRedial()
    {
        {
            CommandBar bar = o.Bar;
            // Single throws unless the bar holds exactly one combo box. Dial is taken as the first
            // button and Hang Up later as the second, so the test depends on the order of the
            // bar's buttons.
            CommandBarComboBox combo = o.Ui(() => bar.Controls.OfType<CommandBarComboBox>().Single());
            CommandBarButton dial = o.Ui(() => bar.Controls.OfType<CommandBarButton>().First());
            o.WaitFor(() => dial.Enabled, "the Dial button enabled once the tray client serves");
            int after = tray.Server.LineCount;

            // The typed number is expected back normalised and matched to a contact: "0721
            // 555-0200" shows as that contact's BusinessTelephoneNumber "+497215550200".
            o.Ui(() => combo.UserChange("0721 555-0200"));
            Assert.Equal("BusinessTelephoneNumber [Maria Lindner]: +497215550200", o.Ui(() => combo.Text));
            o.Ui(() => dial.Execute());

            // The placeCall line must carry the normalised number, so the dial sends what the
            // combo box shows.
            tray.Server.WaitForLine(@"^CALL ucp\.v20\.server\.communication\.call\.placeCall .*\+497215550200", after: after);
            // The test expects the call just placed at index 0 of the redial list.
            RedailEntry entry = o.Ui(() => RedialEntries.GetInstance().Items[0]);
            Assert.Equal(new[] { "+497215550200", "Maria Lindner", "BusinessTelephoneNumber" }, new[] { entry.Callednumber, entry.Contactname, entry.Numbername });
            Assert.NotEqual(new System.Guid().ToString(), entry.Callid);
            CommandBarPopup redial = o.Ui(() => bar.Controls.OfType<CommandBarPopup>().Single());
            // The redial popup is filled asynchronously, hence a wait rather than a direct check.
            o.WaitFor(() => redial.Controls.OfType<CommandBarButton>().Any(b => b.Caption == "BusinessTelephoneNumber [Maria Lindner]: +497215550200"), "the call in the redial popup");

            CommandBarButton hangUp = o.Ui(() => bar.Controls.OfType<CommandBarButton>().ElementAt(1));
            o.WaitFor(() => hangUp.Enabled, "the Hang Up button enabled while the call proceeds");
            o.Ui(() => hangUp.Execute());
            // The hangupCall line must carry the call id stored in the redial entry, which ties
            // that entry to the server's call.
            tray.Server.WaitForLine(@"^CALL ucp\.v20\.server\.communication\.call\.hangupCall " + entry.Callid, after: after);
            o.WaitFor(() => dial.Enabled, "the Dial button enabled again after the hang-up");
        }
    }

    [Fact]
    public void ARingingCallPopsUpTheContactFoundByNumberAndTheHangUpWritesTheJournal()
    {
        {
            CommandBarButton dial = o.Ui(() => o.Bar.Controls.OfType<CommandBarButton>().First());
            o.WaitFor(() => dial.Enabled, "the Dial button enabled once the tray client serves");
            int after = tray.Server.LineCount;
            tray.Server.WriteLine("ring 07219876543 Anna");
            // The call id is taken from the RINGING callback line and used for the answer and
            // hangup commands; for example, a line containing "id=3 state=RINGING" yields "3".
            string id = Regex.Match(tray.Server.WaitForLine("^CALLBACK receiveCallState .*state=RINGING", after: after), @"id=(\w+)").Groups[1].Value;

            o.WaitFor(() => Application.OpenForms.OfType<CallPopup>().Any(p => p.Visible), "a visible call pop-up");
            // Single fails if more than one pop-up is visible.
            CallPopup popup = o.Ui(() => Application.OpenForms.OfType<CallPopup>().Single(p => p.Visible));
            Assert.Equal("Anna Berger", o.Ui(() => popup.Controls.Find("lblName", true)[0].Text));
            Assert.Contains("Berger Maschinenbau GmbH", o.Ui(() => popup.Controls.Find("lblAdditionalInfo", true)[0].Text));

            Outlook.Items journal = o.Ui(() => o.App.Session.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderJournal).Items);
            // Start of the newest journal item at ringing time, the baseline that the hang-up's
            // entry must be later than. Last throws if the journal is empty.
            DateTime rang = o.Ui(() => journal.OfType<Outlook.JournalItem>().Last().Start);
            // The tray client hands each call state on in a thread of its own, so a quick HANGUP can pass
            // the CONNECTED: the hang-up waits, as a person does, until the add-in has the call connected.
            bool connected = false;
            // The |= keeps the flag true once any call_connected state has been seen, even if
            // later states arrive before the poll reads it.
            CallStateChangedHandler seen = state => connected |= state == PhoneCall.CallStates.call_connected;
            GeneralCallHandler.CallStateChanged += seen;
            tray.Server.WriteLine("answer " + id);
            o.WaitFor(() => connected, "the add-in sees the call connected");
            // CallStateChanged is a static event, so the handler is removed before the test goes
            // on.
            GeneralCallHandler.CallStateChanged -= seen;
            tray.Server.WriteLine("hangup " + id);
            // The hang-up is handled asynchronously. The answered call's redial entry reaching
            // InboundOK marks it done before the journal is read.
            o.WaitFor(() => RedialEntries.GetInstance().Items.Any(e => e.Callid == id && e.CallStateEntry == RedailEntry.CallState.InboundOK), "the redial entry of the answered call");
            Outlook.JournalItem entry = o.Ui(() => journal.OfType<Outlook.JournalItem>().Last());
            Assert.Equal("Anna Berger", o.Ui(() => ((Outlook.ContactItem)entry.Links[1].Item).FullName));
            // The hang-up follows the connect at once, so the journal entry's duration is expected
            // to be 0.
            Assert.Equal(0, entry.Duration);
            Assert.True(entry.Start > rang, "the hang-up writes the time the call was connected as the start");
        }
    }
}
