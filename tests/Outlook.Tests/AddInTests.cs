/*
 * Checks the Outlook add-in inside an Outlook instance shared through OutlookFixture. It covers
 * the command bar the add-in builds, how a selected contact or journal entry fills the number
 * combo, number normalisation and lookup by number, saving and reloading the redial list, and the
 * phone client while disconnected. Outlook objects are touched inside o.Ui, and o.WaitFor waits
 * for state that changes later, such as the Dial button.
 */
using System.Collections;
using System.Linq;
using Cyteren.MS.Outlook.CallHandling;
using Cyteren.MS.Outlook.CommonOutlook;
using Cyteren.MS.Outlook.Config;
using Microsoft.Office.Core;
using Xunit;

/// <summary>
/// Tests in one xUnit collection share the fixture and don't run in parallel with each other.
/// </summary>
[Collection("Outlook")]
public class AddInTests
{
    private readonly OutlookFixture o;

    public AddInTests(OutlookFixture fixture) { o = fixture; }

    [Fact]
    public void StartupBuildsTheBarAndSelectingAContactListsItsNumbers()
    {
        CommandBar bar = o.Bar;
        Assert.True(bar.Visible);
        CommandBarComboBox combo = o.Ui(() => bar.Controls.OfType<CommandBarComboBox>().Single());
        // The first control is skipped; the rest must be these four buttons in this order.
        Assert.Equal(new[] { "Dial", "Hang Up", "Latest Calls", "Options" }, o.Ui(() => bar.Controls.OfType<CommandBarControl>().Skip(1).Select(c => c.Caption).ToArray()));

        var anna = o.Contact("Anna Berger");
        o.Ui(() => o.App.ActiveExplorer().Select(anna));

        // Each entry is "field [name]: normalised number", and the combo's Tag holds the contact's
        // EntryID.
        Assert.Equal(new[] { "BusinessTelephoneNumber [Anna Berger]: +497219876543", "MobileTelephoneNumber [Anna Berger]: +491715550101" }, o.Ui(() => combo.Items.ToArray()));
        Assert.Equal(anna.EntryID, combo.Tag);
        // no tray client serves (or the last one has quit): nothing can be dialled
        o.WaitFor(() => !bar.Controls.OfType<CommandBarButton>().First().Enabled, "the Dial button disabled");
    }

    [Fact]
    public void ASelectionWithAJournalEntryListsTheNumbersOfItsContact()
    {
        CommandBarComboBox combo = o.Ui(() => o.Bar.Controls.OfType<CommandBarComboBox>().Single());
        var jonas = o.Contact("Jonas Keller");
        // A new journal item selected together with a contact still makes the combo follow the
        // contact.
        o.Ui(() => o.App.ActiveExplorer().Select(o.App.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olJournalItem), jonas));
        Assert.Equal(jonas.EntryID, o.Ui(() => combo.Tag));
    }

    [Theory]
    [InlineData("0721/9876-543", "+497219876543")]
    [InlineData("0049 30 1234-56", "+4930123456")]
    [InlineData("+49 (0)171 555 0101", "+491715550101")]
    [InlineData("555 0200", "+497215550200")]
    [InlineData("204", "204")]
    [InlineData("", "")]
    public void FormatNumberNormalisesToTheInternationalForm(string number, string expected)
    {
        // 555 0200 is local and gets area 721, giving +497215550200; 204 has three digits and
        // stays an internal number.
        ConfigSettings settings = new ConfigSettings { CountryCode = "+49", AreaCode = "0721", InternalNumberLength = 3 };
        Assert.Equal(expected, Helpers.FormatNumber(number, settings));
    }

    [Theory]
    [InlineData("07219876543")]
    [InlineData("+49 721 9876543")]
    [InlineData("0049-721-98 76 543")]
    [InlineData("9876543")]
    public void FindContactByTelFindsTheContactByANumberInAnyForm(string number)
    {
        // Every form, even 9876543 without an area code, must match Anna's business number.
        Hashtable found = o.Ui(() => Helpers.FindContactByTel(number, ConfigSettings.CurrentSettings));
        Assert.Equal("Anna Berger", found["FullName"]);
        Assert.Equal("BusinessTelephoneNumber", found["NumberName"]);
        Assert.Equal(o.Contact("Anna Berger").EntryID, found["EntryID"]);
        Assert.NotNull(found["StoreID"]);
    }

    [Fact]
    public void FindContactByTelGivesNullForAnUnknownNumber()
    {
        Assert.Null(o.Ui(() => Helpers.FindContactByTel("0711 123456", ConfigSettings.CurrentSettings)));
    }

    [Fact]
    public void TheRedialListSurvivesAReload()
    {
        RedailEntry entry = new RedailEntry("+4930123456", "Jonas Keller", "HomeTelephoneNumber", "ID1") { Callid = "c-42", CallStateEntry = RedailEntry.CallState.OutboundOK };
        RedialEntries.GetInstance().AddItem(entry);
        RedialEntries.SaveRedialList();
        // Reload reads the saved file, so the entry found below comes from disk.
        RedialEntries.Reload();

        RedailEntry read = RedialEntries.GetInstance().Items.First(e => e.Callid == "c-42");
        Assert.Equal(new[] { "+4930123456", "Jonas Keller", "HomeTelephoneNumber", "ID1" }, new[] { read.Callednumber, read.Contactname, read.Numbername, read.Contactid });
        Assert.Equal(RedailEntry.CallState.OutboundOK, read.CallStateEntry);
    }

    [Fact]
    public void GetPhoneIdsIsEmptyWhileDisconnected()
    {
        Assert.Empty(o.Ui(() =>
        {
            NotifyIcon notifier = new NotifyIcon();
            UciOutlookClient client = new UciOutlookClient(notifier);
            // The finally block closes the client and the notifier even if GetPhoneIds throws.
            try { return client.GetPhoneIds(); }
            finally { client.Close(); notifier.CloseNotifier(); }
        }));
    }
}
