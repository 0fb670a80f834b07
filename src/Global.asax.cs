/*
 * Application class whose start handler is empty, so no startup work is done.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.Routing;

namespace SaveImage
{
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {

        }
    }
}
