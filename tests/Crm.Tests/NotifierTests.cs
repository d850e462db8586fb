using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torvaNex.MSCRM.CTI;
using Xunit;

namespace Crm.Tests
{
    public class NotifierTests
    {
        /// <summary>The six start steps end with 0; a missing server fails step 1, no tray client to attach to step 2, a CRM
        /// that does not answer step 4.</summary>
        [Theory]
        [InlineData("stub", true, 0, "Fertig")]
        [InlineData("", true, -1, "Keine Konfigurationsdatei gefunden")]
        [InlineData("stub", false, -2, "Initialisiere TAPI/Cyteren...")]
        [InlineData("closed", true, -4, "Verbinde mit Microsoft CRM...")]
        public void StartRunsTheSixStepsAgainstTheCrm(string server, bool useTapi, int step, string stepName)
        {
            using (CrmStub crm = new CrmStub())
            using (Notifier notifier = new Notifier(server == "stub" ? crm.Url : server == "closed" ? "http://127.0.0.1:" + CrmStub.FreePort() : server, useTapi))
            {
                Assert.Equal(step, notifier.Handling.currentInitStep);
                Assert.Equal(stepName, notifier.Handling.currentInitStepName);
            }
        }

        /// <summary>Accounts and contacts whose phone numbers end with the number are found.</summary>
        [Theory]
        [InlineData("30111222", "contact:Anna Berger")]
        [InlineData("89333444", "account:Dorn Maschinenbau GmbH|contact:Carl Dorn")]
        [InlineData("401234", "")]
        public void SearchNumberFindsTheRecordsOfTheNumber(string number, string expected)
        {
            using (CrmStub crm = new CrmStub())
            {
                mscrmControl control = new mscrmControl(crm.Url + "/");
                Assert.True(control.ConnectToCRM("sampleorg"));
                torvaNexCtiCall call = new torvaNexCtiCall();
                control.SearchNumber(number, ref call);
                Assert.Equal(expected, string.Join("|", call.CallingCrmRecord.Select(r => r.CallerCrmObjectTypeName + ":" + r.CallerCrmName)));
            }
        }

        /// <summary>A call on the TAPI line pops up the one record, the list of several, or "not in the system"; missed, it gets an
        /// activity whose subject names the records found, or the number.</summary>
        [Theory]
        [InlineData("0030111222", "Anna Berger (030111222)", "VERPASST: Anruf von Anna Berger", "regardingobjectid='contact:")]
        [InlineData("0089333444", "089333444 (2 gefunden)", "VERPASST: Anruf von Dorn Maschinenbau GmbH, Carl Dorn", "from='account:.*,contact:")]
        [InlineData("00401234", "0401234 nicht im System.", "VERPASST: Anruf von 0401234", "phonenumber='0401234' directioncode='false'")]
        public void MissedCallPopsUpAndCreatesItsActivity(string number, string popup, string subject, string more)
        {
            using (CrmStub crm = new CrmStub())
            using (Notifier notifier = new Notifier(crm.Url, true, "AutoCreateActivityIncomingMissed", "UseMissedPrefix"))
            {
                Assert.Equal(0, notifier.Handling.currentInitStep);
                notifier.Line("ring " + number);
                notifier.WaitForPopup(popup);
                notifier.Line("hangup");
                crm.WaitForLine("created phonecall .*subject='" + subject + "'.*" + more);
            }
        }

        /// <summary>The central config file is fetched when others hold it open for reading only, as on a read-only share.</summary>
        [Fact]
        public void CentralConfigIsReadWithoutWriteAccess()
        {
            using (CrmStub crm = new CrmStub())
            {
                string central = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
                File.WriteAllText(central, "<?xml version=\"1.0\" encoding=\"utf-8\"?><torvaNexMSCRMCTI><MsCrm40Server>" + crm.Url
                    + "</MsCrm40Server><UseTAPI>true</UseTAPI><LocalServerPort>" + CrmStub.FreePort() + "</LocalServerPort></torvaNexMSCRMCTI>");
                using (new FileStream(central, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (Notifier notifier = new Notifier("", true, "CentralConfigPath=" + central))
                    Assert.Equal(0, notifier.Handling.currentInitStep);
                File.Delete(central);
            }
        }

        /// <summary>A repeated ring (its number with the trunk prefix) and a repeated connect (with no number) change nothing:
        /// one search, one activity.</summary>
        [Fact]
        public void RepeatedLineEventsAreIgnored()
        {
            using (CrmStub crm = new CrmStub())
            using (Notifier notifier = new Notifier(crm.Url, true, "AutoCreateActivityIncomingTaken", "AutoUpdateActivityIncomingTaken"))
            {
                foreach (string command in new[] { "ring 0030111222", "ring 0030111222", "answer", "answer", "hangup" })
                    notifier.Line(command);
                crm.WaitForLine("updated phonecall");
                Assert.Equal(1, crm.Count("Fetch account"));
                Assert.Equal(1, crm.Count("created phonecall"));
            }
        }

        /// <summary>The listener drops a request that is not well-formed and serves on; a request whose declaration comes in two
        /// packets, split inside an escape, is dialled.</summary>
        [Fact]
        public void ListenerDialsASplitRequestAfterAMalformedOne()
        {
            using (CrmStub crm = new CrmStub())
            using (Notifier notifier = new Notifier(crm.Url, true, "AutoCreateActivityOutgoing"))
            {
                notifier.RequestDial("12 & 34");
                notifier.RequestDial("12345", "GET /%3C%3Fxml%".Length);
                crm.WaitForLine("created phonecall \\S+: subject='Anruf bei 12345'");
            }
        }

        /// <summary>Dragging the right or the bottom edge of the list pop-up out of it enlarges the pop-up up to the cursor.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DraggingTheRightOrBottomEdgeOutEnlargesTheListPopup(bool rightEdge)
        {
            using (frmMultiNotification popup = new frmMultiNotification())
            {
                // Shown and hidden once, as at the start, then with a list
                popup.showSimpleMessage("", new[] { "" }, new[] { "" }, new[] { "" });
                popup.Hide();
                popup.showSimpleMessage("089333444", new[] { "a", "b" }, new[] { "", "" }, new[] { "", "" });
                // Show returns before the window manager has placed the pop-up: first it stands where showWindowAtPosition put it
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                Settle(() => popup.PointToScreen(Point.Empty) == new Point(area.Width - popup.Width - popup.positionXModifier, area.Height - popup.Height - popup.positionYModifier));
                Size size = popup.Size;
                Point edge = rightEdge ? new Point(size.Width - 2, size.Height / 2) : new Point(size.Width / 2, size.Height - 2);
                Raise(popup, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 1, edge.X, edge.Y, 0));
                Point mouse = popup.PointToScreen(rightEdge ? new Point(size.Width + 10, edge.Y) : new Point(edge.X, size.Height + 10));
                Cursor.Position = mouse;
                // The pointer's move arrives before the form sees the mouse leave
                Settle(() => Control.MousePosition == mouse);
                Raise(popup, "OnMouseLeave", EventArgs.Empty);
                Assert.Equal(rightEdge ? new Size(size.Width + 10, size.Height) : new Size(size.Width, size.Height + 10), popup.Size);
            }
        }

        private static void Settle(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        private static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }
    }
}
