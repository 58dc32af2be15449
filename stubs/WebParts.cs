// Stand-ins for the ASP.NET Web Parts framework types that Mono's System.Web lacks: a zone holds the web
// parts written inside it in the page markup; the manager finds every web part in the page's zones.
using System.Collections.Generic;
using System.Linq;

namespace System.Web.UI.WebControls.WebParts
{
    public class WebPartCollection : List<WebPart>
    {
        public WebPartCollection(IEnumerable<WebPart> webParts)
            : base(webParts)
        {
        }
    }

    public abstract class WebPartZoneBase : Panel
    {
        public WebPartCollection WebParts
        {
            get { return new WebPartCollection(Controls.OfType<WebPart>()); }
        }
    }

    public class WebPartZone : WebPartZoneBase
    {
    }

    public class WebPartManager : Control
    {
        public static WebPartManager GetCurrentWebPartManager(Page page)
        {
            return (WebPartManager)page.Items[typeof(WebPartManager)];
        }

        public WebPartCollection WebParts
        {
            get { return new WebPartCollection(Zones(Page).SelectMany(zone => zone.WebParts)); }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Page.Items[typeof(WebPartManager)] = this;
        }

        private static IEnumerable<WebPartZoneBase> Zones(Control control)
        {
            if (control is WebPartZoneBase) return new[] { (WebPartZoneBase)control };
            return control.Controls.Cast<Control>().SelectMany(Zones);
        }
    }
}
