namespace torvaNex.MSCRM.CTI.Properties
{
    /// <summary>
    /// Bilder der Anwendung aus Properties/Resources.resx
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("torvaNex.MSCRM.CTI.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap telephone
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("telephone"); }
        }

        internal static global::System.Drawing.Bitmap uhr_klein
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("uhr_klein"); }
        }

        internal static global::System.Drawing.Bitmap cyteren_splash_bkg21
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("cyteren_splash_bkg21"); }
        }
    }
}
