using System.Linq;
using Cyteren.MS.Outlook.CommonOutlook;
using Microsoft.Office.Core;
using Xunit;

/// <summary>Calls through the tray client (005) logged in to the telephony stand-in.</summary>
public class CallTests : IClassFixture<OutlookFixture>
{
    private readonly OutlookFixture o;

    public CallTests(OutlookFixture fixture) { o = fixture; }

    [Fact]
    public void ATypedNumberIsNormalisedDialledAndRecordedForRedial()
    {
        using (TrayClientProcess tray = new TrayClientProcess())
        {
            CommandBar bar = o.Bar;
            CommandBarComboBox combo = o.Ui(() => bar.Controls.OfType<CommandBarComboBox>().Single());
            CommandBarButton dial = o.Ui(() => bar.Controls.OfType<CommandBarButton>().First());
            o.WaitFor(() => dial.Enabled, "the Dial button enabled once the tray client serves");
            int after = tray.Server.LineCount;

            o.Ui(() => combo.UserChange("0721 555-0200"));
            Assert.Equal("BusinessTelephoneNumber [Maria Lindner]: +497215550200", o.Ui(() => combo.Text));
            o.Ui(() => dial.Execute());

            tray.Server.WaitForLine(@"^CALL ucp\.v20\.server\.communication\.call\.placeCall .*\+497215550200", after: after);
            RedailEntry entry = o.Ui(() => RedialEntries.GetInstance().Items[0]);
            Assert.Equal(new[] { "+497215550200", "Maria Lindner", "BusinessTelephoneNumber" }, new[] { entry.Callednumber, entry.Contactname, entry.Numbername });
            Assert.NotEqual(new System.Guid().ToString(), entry.Callid);
            CommandBarPopup redial = o.Ui(() => bar.Controls.OfType<CommandBarPopup>().Single());
            o.WaitFor(() => redial.Controls.OfType<CommandBarButton>().Any(b => b.Caption == "BusinessTelephoneNumber [Maria Lindner]: +497215550200"), "the call in the redial popup");
        }
    }
}
