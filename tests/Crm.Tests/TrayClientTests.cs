using System;
using System.Text.RegularExpressions;
using Xunit;

namespace Crm.Tests
{
    /// <summary>The notifier on the tray client (UseTAPI false), the tray client logged in to the telephony stand-in.</summary>
    public class TrayClientTests
    {
        /// <summary>Ringing, connected and hung up reach the notifier: the taken call's activity is created, opened and updated with start and end.</summary>
        [Fact]
        public void TakenCallCreatesOpensAndUpdatesItsActivity()
        {
            using (TrayClientProcess tray = new TrayClientProcess())
            using (CrmStub crm = new CrmStub())
            using (Notifier notifier = new Notifier(crm.Url, false, "AutoCreateActivityIncomingTaken", "AutoUpdateActivityIncomingTaken"))
            {
                Assert.Equal(0, notifier.Handling.currentInitStep);
                int after = tray.Server.LineCount;
                tray.Server.WriteLine("ring 0030111222 Anna");
                string id = Regex.Match(tray.Server.WaitForLine("id=\\d+ state=RINGING", after: after), "id=(\\d+)").Groups[1].Value;
                notifier.WaitForPopup("Anna Berger (030111222)");
                tray.Server.WriteLine("answer " + id);
                string activity = crm.WaitForLine("created phonecall (\\S+): subject='Anruf von Anna Berger' phonenumber='030111222' directioncode='false'").Groups[1].Value;
                Notifier.WaitForOpenedLink("/sampleorg/activities/phone/edit.aspx\\?id=" + activity);
                tray.Server.WriteLine("hangup " + id);
                crm.WaitForLine("updated phonecall " + activity + ": actualstart='\\S+' actualend='\\S+'");
            }
        }

        /// <summary>A browser request to the local port dials the trunk prefix and the number through the tray client; the outgoing call gets its activity.</summary>
        [Fact]
        public void ClickToDialPlacesThePrefixedNumber()
        {
            using (TrayClientProcess tray = new TrayClientProcess())
            using (CrmStub crm = new CrmStub())
            using (Notifier notifier = new Notifier(crm.Url, false, "AutoCreateActivityOutgoing"))
            {
                int after = tray.Server.LineCount;
                notifier.RequestDial("12345");
                tray.Server.WaitForLine("placeCall 012345", after: after);
                crm.WaitForLine("created phonecall \\S+: subject='Anruf bei 12345' phonenumber='12345' directioncode='true'");
            }
        }
    }
}
