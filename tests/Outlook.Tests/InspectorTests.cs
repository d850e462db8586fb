/*
 * Asks the add-in's ribbon for the labels of its CallField drop-down while an Outlook inspector
 * shows a contact or a journal item. The ribbon object is obtained from the add-in through
 * IAddInServiceRequest, and a minimal IRibbonControl carries the inspector as its Context. The
 * labels are then read by index through GetItemCount and GetItemLabel.
 */
using System;
using System.Linq;
using Cyteren.MS.Outlook.AddIn;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

/// <summary>The inspector ribbon reads the OutlookInspector made for each contact or journal inspector.</summary>
[Collection("Outlook")]
public class InspectorTests
{
    private readonly OutlookFixture o;

    public InspectorTests(OutlookFixture fixture) { o = fixture; }

    /// <summary>
    /// Carries only what the ribbon callbacks read: the control id and, in Context, the inspector
    /// whose item is shown.
    /// </summary>
    private class Control : IRibbonControl
    {
        public string Id { get; set; }
        public object Context { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>
    /// Runs wholly on the UI thread. It opens an inspector for the item, reads every label before
    /// closing it and returns them in ribbon order.
    /// </summary>
    private string[] CallField(object item)
    {
        return o.Ui(() =>
        {
            Ribbon ribbon = (Ribbon)((IAddInServiceRequest)o.AddIn).RequestService(typeof(IRibbonExtensibility).GUID);
            Outlook.Inspector inspector = o.App.Inspectors.Add(item);
            Control field = new Control { Id = "CallField", Context = inspector };
            string[] labels = Enumerable.Range(0, ribbon.GetItemCount(field)).Select(i => ribbon.GetItemLabel(field, i)).ToArray();
            inspector.CloseInspector();
            return labels;
        });
    }

    [Fact]
    public void TheCallFieldListsTheNumbersOfAContact()
    {
        // Each label has the form "number name [contact's full name]: number", one per telephone
        // field of the contact.
        Assert.Equal(new[] { "BusinessTelephoneNumber [Jonas Keller]: +49301234567", "HomeTelephoneNumber [Jonas Keller]: +4989445566" }, CallField(o.Contact("Jonas Keller")));
    }

    [Fact]
    public void TheCallFieldListsTheNumbersOfAJournalEntrysLinkedContacts()
    {
        Outlook.JournalItem journal = o.Ui(() =>
        {
            Outlook.JournalItem j = (Outlook.JournalItem)o.App.CreateItem(Outlook.OlItemType.olJournalItem);
            j.Links.Add(o.Contact("Maria Lindner"));
            j.Links.Add(o.Contact("Jonas Keller"));
            return j;
        });
        // Labels follow the order in which the contacts were linked, and within a contact the
        // business number comes before the home number.
        Assert.Equal(new[] { "BusinessTelephoneNumber [Maria Lindner]: +497215550200", "BusinessTelephoneNumber [Jonas Keller]: +49301234567", "HomeTelephoneNumber [Jonas Keller]: +4989445566" }, CallField(journal));
    }
}
