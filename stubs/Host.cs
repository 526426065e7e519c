// Stand-ins for the content-management host that creates and runs the wiki provider; the host is
// not rebuilt here. Only the types and members that the provider uses are written.
using System;
using System.Configuration.Provider;
using System.IO;
using System.Web;
using System.Web.UI;

namespace Telerik.Cms.Engine.Data.Providers
{
    /// <summary>
    /// The host's base for content providers.
    /// </summary>
    public abstract class DefaultProvider : ProviderBase
    {
        public abstract ITemplate SelectContentDialogLayoutTemplate { get; }
    }
}

namespace Telerik.Cms.Engine.WebControls
{
    /// <summary>
    /// The host's select-content dialog; only its type is used.
    /// </summary>
    public class SelectContentDialog : Control
    {
    }
}

namespace Telerik.Security
{
    public static class SecurityManager
    {
        /// <summary>
        /// The name of the current request's signed-in user.
        /// </summary>
        public static string GetCurrentUserName()
        {
            return HttpContext.Current.User.Identity.Name;
        }
    }
}

namespace Telerik.Framework.Web
{
    public static class ControlUtils
    {
        /// <summary>
        /// Loads the embedded template resourceName from assemblyInfo's assembly (the provider
        /// gives no templatePath) as a template that adds its markup as text; no markup is compiled.
        /// </summary>
        public static ITemplate GetTemplate(string templatePath, string resourceName, Type assemblyInfo,
            Type resourcesInfo, Type controlType, string providerName)
        {
            Stream stream = assemblyInfo.Assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                throw new ArgumentException("No embedded template " + resourceName, "resourceName");
            }

            string markup;
            using (StreamReader reader = new StreamReader(stream))
            {
                markup = reader.ReadToEnd();
            }
            return new CompiledTemplateBuilder(container => container.Controls.Add(new LiteralControl(markup)));
        }
    }
}
