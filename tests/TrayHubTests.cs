/*
 * Runs the tray program end to end. It imports a test certificate with certmgr, starts a local
 * HTTP listener that plays the transmission callback, and launches OBDAVIOTrayApp on an STA thread
 * whose private URL field it reads by reflection. It then posts hub calls to Version and SignXML.
 * It checks that an unknown signer returns an error and uploads nothing, and that a known signer's
 * XML is uploaded. After the message loop ends, it checks that the hub stops answering and that
 * the uploaded signature verifies against the certificate.
 */
namespace OBDAVIO.ECRT_MAS.TRAY_APP.Tests
{
    using System;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml;
    using Xunit;

    public class TrayHubTests
    {
        /// <summary>
        /// Liga o programa como Program, chama o TrayHub e sai como o Sair
        /// </summary>
        [Fact]
        public void LigaRespondeVersionAssinaXMLESai()
        {
            // ato holds the first two hub arguments, the id 42 and the callback URL, as JSON with
            // a trailing comma so the signer name can be appended.
            string pfx = "../../../Teste.pfx", ato = "\"42\",\"http://localhost:9686/ato/\",", url = null, xmlPostado = null;
            foreach (var acao in new[] { "-add", "-importKey" })
                System.Diagnostics.Process.Start("certmgr", acao + " -c -p teste My " + pfx).WaitForExit();
            var callback = new HttpListener();
            callback.Prefixes.Add("http://localhost:9686/ato/");
            callback.Start();
            System.Threading.Tasks.Task.Run(async () =>
            {
                while (true)
                {
                    var pedido = await callback.GetContextAsync();
                    // Only a request with a body for id 42 is recorded, so the download leaves
                    // xmlPostado unchanged. Every request is answered with <ato>1</ato>, which is
                    // the XML the program signs.
                    if (pedido.Request.HasEntityBody && pedido.Request.QueryString["idTransmissao"] == "42") xmlPostado = new StreamReader(pedido.Request.InputStream).ReadToEnd();
                    pedido.Response.Close(System.Text.Encoding.UTF8.GetBytes("<ato>1</ato>"), false);
                }
            });
            var programa = new Thread(() =>
            {
                var app = new OBDAVIOTrayApp();
                url = (string)app.GetType().GetField("URL", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(app);
                Application.Run(app);
            });
            programa.SetApartmentState(ApartmentState.STA);
            programa.Start();
            // Waits until the thread has read the URL, which happens before it enters the message
            // loop.
            SpinWait.SpinUntil(() => url != null);
            string Chamar(string metodo, string argumentos) =>
                new WebClient().UploadString(url + "signalr/send", "data=" + Uri.EscapeDataString("{\"H\":\"TrayHub\",\"M\":\"" + metodo + "\",\"A\":[" + argumentos + "],\"I\":0}"));
            Assert.Equal("{\"I\":\"0\"}", Chamar("Version", ""));
            Assert.Contains("NINGUEM", Chamar("SignXML", ato + "\"NINGUEM\""));
            Assert.Null(xmlPostado);
            Assert.Equal("{\"I\":\"0\"}", Chamar("SignXML", ato + "\"12345678900\""));
            Application.Exit();
            programa.Join();
            // Once the message loop has ended, the same call is expected to fail.
            Assert.Throws<WebException>(() => Chamar("Version", ""));
            var xml = new XmlDocument { PreserveWhitespace = true };
            xml.LoadXml(xmlPostado);
            var assinatura = new SignedXml(xml);
            assinatura.LoadXml((XmlElement)xml.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            Assert.True(assinatura.CheckSignature(new X509Certificate2(pfx, "teste"), true));
        }
    }
}
