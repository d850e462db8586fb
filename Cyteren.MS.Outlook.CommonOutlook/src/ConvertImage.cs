namespace Cyteren.MS.Outlook.CommonOutlook
{
    /// <summary>
    /// Marks this assembly: the add-in loads its button images from the resources beside it.
    /// </summary>
    public class ConvertImage
    {
    }
}
