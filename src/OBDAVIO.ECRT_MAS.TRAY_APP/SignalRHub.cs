namespace OBDAVIO.ECRT_MAS.TRAY_APP
{
    using Microsoft.AspNet.SignalR.Hubs;
    /// <summary>
    /// Classe que implementa o Hub, e as funções que serão executadas pela comunicação com o Javascript
    /// </summary>

    [HubName("TrayHub")]
    public class TrayHub : Microsoft.AspNet.SignalR.Hub<ITrayClient>
    {
        /// <summary>
        /// This must be set to the UI thread's context before SignXML runs, or the Send call
        /// throws.
        /// </summary>
        internal static System.Threading.SynchronizationContext ContextoDaTela;
        /// <summary>
        /// script que valida a conexão enviada pelo Javascript
        /// </summary>
        public void Version()
        {

        }
        /// <summary>
        /// Script que inicia a assinatura
        /// </summary>
        /// <param name="idTransmissao"></param>
        /// <param name="callback"></param>
        /// <param name="assinadores"></param>
        public void SignXML(string idTransmissao, string callback, string assinadores)
        {
            Andamento andamento = new Andamento();
            // Send blocks until the form is shown, so Invoke inside IniciarAssinatura has a
            // handle. The hub call returns only after signing ends.
            ContextoDaTela.Send(_ => andamento.Show(), null);
            andamento.IniciarAssinatura(idTransmissao, callback,assinadores);
        
        
    }
        
    }
}
