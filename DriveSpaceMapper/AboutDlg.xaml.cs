/*
 * Supplies the About window with product details and handles its two buttons. Each read-only
 * property first reads an assembly attribute of the running assembly through reflection. When that
 * gives an empty string, it looks up the same item in an XML document held by the window resource
 * "aboutProvider", which is found once and then cached in xmlDoc. The XAML binds to these
 * properties. The hyperlink handler opens the clicked URI, and the readme button opens readme.txt
 * from beside the assembly or warns when that file is absent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Navigation;
using System.Xml;

namespace PelsaNo.DriveSpaceMapper
{
    /// <summary>
    /// Interaction logic for AboutDlg.xaml
    /// </summary>
    public partial class AboutDlg : Window
    {
        /// <summary>
        /// Cache for the resource XML document. It stays null until ResourceXmlDocument finds a
        /// document, and the lookup is retried on every access while it is still null.
        /// </summary>
        private XmlDocument xmlDoc;
        /// <summary>
        /// Names of the public properties read by reflection from the matching Assembly*Attribute
        /// types, so each must match a property name on that attribute exactly, e.g. "Title" on
        /// AssemblyTitleAttribute.
        /// </summary>
        const string propertyNameTitle = "Title";
        const string propertyNameDescription = "Description";
        const string propertyNameProduct = "Product";
        const string propertyNameCopyright = "Copyright";
        const string propertyNameCompany = "Company";
        const string xPathRoot = "ApplicationInfo/";
        const string xPathTitle = "ApplicationInfo/Title";
        const string xPathVersion = "ApplicationInfo/Version";
        const string xPathDescription = "ApplicationInfo/Description";
        const string xPathProduct = "ApplicationInfo/Product";
        const string xPathCopyright = "ApplicationInfo/Copyright";
        const string xPathCompany = "ApplicationInfo/Company";
        const string xPathLink = "ApplicationInfo/Link";
        const string xPathLinkUri = "ApplicationInfo/Link/@Uri";

        public AboutDlg()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Opens the link's target in a new process and marks the event handled, so the window does
        /// not try to navigate itself. Links with no URI or an empty one are ignored. AbsoluteUri
        /// throws for a relative URI, so the URI in the resource must be absolute.
        /// </summary>
        private void hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (e.Uri != null && !string.IsNullOrEmpty(e.Uri.OriginalString))
            {
                string s = e.Uri.AbsoluteUri;
                Process.Start(new ProcessStartInfo(s));
                e.Handled = true;
            }
        }
        #region Read-only Properties
        public string ProductTitle
        {
            get
            {
                string result = CalculatePropertyValue<AssemblyTitleAttribute>(propertyNameTitle, xPathTitle);
                if (string.IsNullOrEmpty(result))
                {
                    // If Assembly Title is not set, use the file name.
                    result = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
                }
                return result;
            }
        }

        public string Version
        {
            get
            {
                string result = string.Empty;
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                if (version != null)
                {
                    result = version.ToString();
                }
                else
                {
                    result = GetLogicalResourceString(xPathVersion);
                }
                return result;
            }
        }

        public string Description
        {
            get
            {
                return CalculatePropertyValue<AssemblyDescriptionAttribute>(propertyNameDescription, xPathDescription);
            }
        }

        public string Product
        {
            get
            {
                return CalculatePropertyValue<AssemblyProductAttribute>(propertyNameProduct, xPathProduct);
            }
        }

        public string Copyright
        {
            get
            {
                return CalculatePropertyValue<AssemblyCopyrightAttribute>(propertyNameCopyright, xPathCopyright);
            }
        }

        public string Company
        {
            get
            {
                return CalculatePropertyValue<AssemblyCompanyAttribute>(propertyNameCompany, xPathCompany);
            }
        }

        public string LinkText
        {
            get
            {
                return GetLogicalResourceString(xPathLink);
            }
        }

        public string LinkUri
        {
            get
            {
                return GetLogicalResourceString(xPathLinkUri);
            }
        }
        #endregion

        /// <summary>
        /// Takes the first attribute of type T on the executing assembly and reads the named public
        /// instance property from it. It falls back to the XML query only when the result is
        /// exactly string.Empty. A missing attribute or missing property leaves the result empty,
        /// so it reaches the XML too. A property that returns null gives null, which skips the
        /// fallback.
        /// </summary>
        string CalculatePropertyValue<T>(string propertyName, string xpathQuery)
        {
            string result = string.Empty;
            object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(T), false);
            if (attributes.Length > 0)
            {
                T assAttribute = (T)attributes[0];
                PropertyInfo pi = assAttribute.GetType().GetProperty(
                    propertyName, BindingFlags.Instance | BindingFlags.Public);
                if (pi != null)
                    result = pi.GetValue(attributes[0], null) as string;
            }
            if (result == string.Empty)
                result = GetLogicalResourceString(xpathQuery);
            return result;
        }

        /// <summary>
        /// Looks up the XmlDataProvider keyed "aboutProvider", searching from this window's
        /// resources upward, and caches its Document. A missing provider, or a Document not yet
        /// available, leaves xmlDoc null. The lookup then repeats on the next call, and callers get
        /// null until it succeeds.
        /// </summary>
        protected virtual XmlDocument ResourceXmlDocument
        {
            get
            {
                if (xmlDoc == null)
                {
                    XmlDataProvider xmlDataProvider = this.TryFindResource("aboutProvider") as XmlDataProvider;
                    if (xmlDataProvider != null)
                        xmlDoc = xmlDataProvider.Document;
                }
                return xmlDoc;
            }
        }

        /// <summary>
        /// Returns the text of the first node matching the query: an attribute's Value, or an
        /// element's InnerText, which joins the text of all its descendants. No document or no
        /// match gives string.Empty, never null.
        /// </summary>
        protected virtual string GetLogicalResourceString(string xpathQuery)
        {
            string result = string.Empty;
            XmlDocument doc = this.ResourceXmlDocument;
            if (doc != null)
            {
                XmlNode node = doc.SelectSingleNode(xpathQuery);
                if (node != null)
                {
                    if (node is XmlAttribute)
                        result = node.Value;
                    else
                        result = node.InnerText;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the readme path from the folder of the executing assembly, e.g. C:\App\Tool.exe
        /// gives C:\App\readme.txt, and hands that path to Process.Start. When the file is missing,
        /// a warning box owned by this window is shown instead.
        /// </summary>
        private void btnReadme_Click(object sender, RoutedEventArgs e)
        {
            string assemblyFile = Assembly.GetExecutingAssembly().Location;
            var file = new FileInfo(assemblyFile);
            var readme = Path.Combine(file.DirectoryName, "readme.txt");
            if (File.Exists(readme))
            {
                Process.Start(readme);
            }
            else
            {
                MessageBox.Show(this, 
                    "Unable to locate readme.txt. Please check the installation of the program.",
                    "Readme not found", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
    }
}
