/*
 * Downloads an XML document from a callback URL, signs it once per named signer with a matching
 * certificate from the current user's store, and uploads the signed result to that same URL. Every
 * progress message, and the final close, goes through Invoke, so the label and form are only
 * touched on the thread that owns them.
 */
namespace OBDAVIO.ECRT_MAS.TRAY_APP
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Windows.Forms;
    using System.Xml;

    /// <summary>
    /// Formulário que mostra o andamento da assinatura do XML da transmissão
    /// </summary>
    public class Andamento : Form
    {
        private readonly Label etapa = new Label { Dock = DockStyle.Fill };

        public Andamento()
        {
            Text = "Assinador do XML na transmissão do ato eletrônico (E-Cartório)";
            Controls.Add(etapa);
        }

        /// <summary>
        /// Assina o XML do callback com o certificado de cada assinador (nome ou CPF, separados por ';') e o devolve
        /// </summary>
        public void IniciarAssinatura(string idTransmissao, string callback, string assinadores)
        {
            // Invoke needs the form's window handle, so the form must already have a handle when
            // this method runs.
            Action<string> mostrarEtapa = texto => Invoke((Action)(() => etapa.Text = texto));
            try
            {
                // The id is escaped so characters such as & or spaces cannot break the query. The
                // same URL, for example callback + "?idTransmissao=42", serves both the download
                // and the upload.
                string url = callback + "?idTransmissao=" + Uri.EscapeDataString(idTransmissao);
                var cliente = new WebClient { Encoding = System.Text.Encoding.UTF8 };
                // Whitespace is preserved because the digest covers the exact text, and a verifier
                // loading the document the same way must see identical nodes.
                var xml = new XmlDocument { PreserveWhitespace = true };
                mostrarEtapa("Baixando o XML");
                xml.LoadXml(cliente.DownloadString(url));
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                // Empty entries are dropped, so "A;;B;" yields two signers, and a string of only
                // semicolons is rejected before anything is downloaded or signed.
                var nomes = assinadores.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (nomes.Length == 0) throw new ArgumentException("Nenhum assinador informado");
                foreach (string nome in nomes)
                {
                    mostrarEtapa("Assinando por " + nome);
                    // Picks the first certificate with a private key whose subject contains the
                    // name as a case-sensitive substring, so a CPF such as 12345678900 matches
                    // wherever it appears in the subject.
                    var certificado = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c => c.HasPrivateKey && c.Subject.Contains(nome))
                        ?? throw new ArgumentException("Nenhum certificado do assinador " + nome);
                    var assinatura = new SignedXml(xml) { SigningKey = certificado.PrivateKey };
                    // An empty URI references the whole document, and the enveloped transform
                    // keeps the signature being added out of its own digest.
                    var referencia = new Reference("");
                    referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                    assinatura.AddReference(referencia);
                    assinatura.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
                    assinatura.ComputeSignature();
                    // Each signature is appended as the last child of the root, so two signers
                    // leave two Signature elements in the order the names were given.
                    xml.DocumentElement.AppendChild(xml.ImportNode(assinatura.GetXml(), true));
                }
                mostrarEtapa("Enviando o XML assinado");
                cliente.UploadString(url, xml.OuterXml);
            }
            finally
            {
                // Because this runs in finally, a failed download, a missing certificate or a
                // failed upload still closes the form, and the exception then propagates to the
                // caller.
                Invoke((Action)Close);
            }
        }
    }
}
