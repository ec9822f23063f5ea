/*
 * Application class whose start handler performs no startup work.
 */
namespace OAuthClient {
    using System;

    public class Global : System.Web.HttpApplication {

        protected void Application_Start(object sender, EventArgs e) {
        }
    }
}
