namespace OBDAVIO.ECRT_MAS.TRAY_APP
{
    using Microsoft.AspNet.SignalR;
    using Owin;

    public class Startup
    {
        /// <summary>
        /// Script que da configurações de HUB no Windows
        /// </summary>
        /// <param name="app"></param>
           public void Configuration(IAppBuilder app)
        {
            // This is registered before MapSignalR so that cross-origin browser pages can reach
            // the hub. Detailed errors let callers see why signing failed.
            app.UseCors(Microsoft.Owin.Cors.CorsOptions.AllowAll);
            app.MapSignalR(
              new HubConfiguration()
              {
                  EnableDetailedErrors = true,
                  EnableJSONP = false
              });
        }
    }
}
