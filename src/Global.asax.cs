/*
 * Starts the web application and, once at start-up, registers the REST service on an ASP.NET
 * route. The other application and session handlers are empty.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.Routing;
using System.ServiceModel.Activation;

namespace EasyTrackerWebServices
{
    public class Global : System.Web.HttpApplication
    {

        protected void Application_Start(object sender, EventArgs e)
        {
            RegisterRoutes();
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Maps the Tasks prefix to RestLocationTrackingServices through WebServiceHostFactory, so
        /// each contract template is reached under it, for example Tasks/GetStores/.
        /// </summary>
        private void RegisterRoutes()
        {
            RouteTable.Routes.Add(new ServiceRoute("Tasks", new WebServiceHostFactory(), typeof(RestLocationTrackingServices)));
        }
    }
}
