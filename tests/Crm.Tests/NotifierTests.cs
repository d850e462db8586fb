using System;
using System.Linq;
using torvaNex.MSCRM.CTI;
using Xunit;

namespace Crm.Tests
{
    public class NotifierTests
    {
        /// <summary>The six start steps end with 0; a missing server fails step 1, a CRM that does not answer step 4.</summary>
        [Theory]
        [InlineData("stub", 0, "Fertig")]
        [InlineData("", -1, "Keine Konfigurationsdatei gefunden")]
        [InlineData("closed", -4, "Verbinde mit Microsoft CRM...")]
        public void StartRunsTheSixStepsAgainstTheCrm(string server, int step, string stepName)
        {
            using (CrmStub crm = new CrmStub())
            using (Notifier notifier = new Notifier(server == "stub" ? crm.Url : server == "closed" ? "http://127.0.0.1:" + CrmStub.FreePort() : server, true))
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
    }
}
