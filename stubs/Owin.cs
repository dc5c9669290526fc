// Stand-in for Owin and SignalR's self-host (not served here): each request is a hub call, POST data={"H","M","A","I"}.
namespace Owin
{
    public interface IAppBuilder
    {
        void UseCors(object options);

        void MapSignalR(Microsoft.AspNet.SignalR.HubConfiguration hubs);
    }
}

namespace Microsoft.Owin.Cors { public static class CorsOptions { public static readonly object AllowAll = 0; } }

namespace Microsoft.AspNet.SignalR
{
    public class HubConfiguration { public bool EnableDetailedErrors, EnableJSONP; }

    public abstract class Hub<T> { }
}

namespace Microsoft.AspNet.SignalR.Hubs { public class HubNameAttribute : System.Attribute { public string Name; public HubNameAttribute(string name) => Name = name; } }

namespace Microsoft.Owin.Hosting
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Threading.Tasks;

    public class WebApp : global::Owin.IAppBuilder, IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private bool cors;

        public static IDisposable Start<TStartup>(string url) where TStartup : new()
        {
            var app = new WebApp();
            typeof(TStartup).GetMethod("Configuration").Invoke(new TStartup(), new object[] { app });
            app.listener.Prefixes.Add(url);
            app.listener.Start();
            Task.Run(async () => { while (true) { var context = await app.listener.GetContextAsync(); _ = Task.Run(() => app.Answer(context, typeof(TStartup).Assembly)); } });
            return app;
        }

        /// <summary>
        /// The options are ignored and any origin is always allowed, whereas the Owin CORS
        /// middleware applies the policy it is given.
        /// </summary>
        public void UseCors(object options) => cors = true;

        /// <summary>
        /// Empty body: the hub route and flags are ignored, and every request is handled regardless
        /// of its path.
        /// </summary>
        public void MapSignalR(AspNet.SignalR.HubConfiguration hubs) { }

        public void Dispose() => listener.Close();

        private void Answer(HttpListenerContext context, Assembly assembly)
        {
            if (cors) context.Response.AddHeader("Access-Control-Allow-Origin", "*");
            var answer = new JObject();
            try
            {
                string form = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                var call = JObject.Parse(Uri.UnescapeDataString(form.Split('&').First(p => p.StartsWith("data=")).Substring(5).Replace('+', ' ')));
                answer["I"] = call["I"].ToString();
                var hub = assembly.GetTypes().First(t => t.GetCustomAttribute<AspNet.SignalR.Hubs.HubNameAttribute>()?.Name.Equals((string)call["H"], StringComparison.OrdinalIgnoreCase) == true);
                var method = hub.GetMethods().First(m => m.Name.Equals((string)call["M"], StringComparison.OrdinalIgnoreCase));
                // The method's return value is discarded, whereas SignalR sends it back in "R".
                method.Invoke(Activator.CreateInstance(hub), method.GetParameters().Select((p, i) => call["A"][i].ToObject(p.ParameterType)).ToArray());
            }
            catch (Exception e)
            {
                answer["E"] = (e.InnerException ?? e).Message;
            }
            context.Response.Close(System.Text.Encoding.UTF8.GetBytes(answer.ToString(Newtonsoft.Json.Formatting.None)), false);
        }
    }
}
