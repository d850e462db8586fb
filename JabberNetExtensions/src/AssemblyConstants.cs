using System.Resources;
using log4net;
using JabberNetExtensions;

namespace JabberNetExtensions
{
    /// <summary>
    /// Used to hold versioning assembly attributes.  These are automatically set via a 
    /// prebuild process with values obtained from subversion.
    /// </summary>
    public struct AssemblyConstants
    {
        /// <summary>
        /// Hard coded guid
        /// </summary>
        public const string ASSEMBLY_GUID = "635a0529-9fb2-4834-8b09-fe397585bfec";

        /// <summary>
        /// The subversion information revision
        /// </summary>
        public const string SVN_REVISION = "21";

        /// <summary>
        /// The subversion language date information
        /// </summary>
        public const string SVN_DATE = "2010/04/26 12:26:44";

        /// <summary>
        /// Subversion development URL.  This is the full path to the repository.
        /// </summary>
        public const string SVN_URL = @"http://203.0.113.8/repos/fensavex-jabber-net-extensions/trunk";

        /// <summary>
        /// Build date
        /// </summary>
        public const string BUILD_TIME = "2010/04/26 12:27:10";

        /// <summary>
        /// The current version for our configuration files.  The format for this string should be:
        /// MAJOR REV.MINOR REV.BUGFIX.SVN REVISION
        /// </summary>
        public const string VERSION = "1.2.1" + "." + SVN_REVISION;

        /// <summary>
        /// Company name
        /// </summary>
        public const string COMPANY_NAME = "fensavex software GmbH";

        /// <summary>
        /// Product name
        /// </summary>
        public const string PRODUCT_NAME = "JabberNet Extentions";

        /// <summary>
        /// Details about the product
        /// </summary>
        public const string PRODUCT_DESCRIPTION = "JabberNet Extentions";
    }
}
