namespace OBDAVIO.ECRT_MAS.TRAY_APP
{
    using Microsoft.Owin.Hosting;
    using System;
    using System.Drawing;
    using System.Net.NetworkInformation;
    using System.Windows.Forms;

    /// <summary>
    /// Classe pricipal, que inicia a aplicação
    /// </summary>
    public class OBDAVIOTrayApp : ApplicationContext
    {
        private NotifyIcon trayIcon;
        private IDisposable m_SignalRHub;

        private string URL = "http://localhost:8080/TrayHub/";

        /// <summary>
        /// metódo principal da classe
        /// </summary>
        public OBDAVIOTrayApp()
        {
            // Disposing the host on ApplicationExit stops it on every exit path, not only the
            // "Sair" menu item.
            Application.ApplicationExit += this.OnApplicationExit;
            TrayHub.ContextoDaTela = new WindowsFormsSynchronizationContext();

            trayIcon = new NotifyIcon()
            {
                Icon = Icon.FromHandle(Properties.Resources.Icon.GetHicon()),
                Text = "Assinador do XML na transmissão do ato eletrônico (E-Cartório)",
                Visible = true,
            };

            // Ports are tried in the order 9685, 8080, 4578, 3625, and the first with no active
            // TCP listener wins. If all four are taken, URL keeps its initial 8080 value.
            if (CheckAvailableServerPort(9685))
            {
                URL = "http://localhost:9685/TrayHub/";
            }
            else if (CheckAvailableServerPort(8080))
            { 
                URL = "http://localhost:8080/TrayHub/";
            }
            else if (CheckAvailableServerPort(4578))
            {
                URL = "http://localhost:4578/TrayHub/";
            }
            else if (CheckAvailableServerPort(3625))
            {
                URL = "http://localhost:3625/TrayHub/";
            }
            LigarServidor();

        }
        /// <summary>
        /// metódo que liga a a chamda para o servidor 
        /// </summary>
        private void LigarServidor()
        {
            // The menu is built from URL before the server starts, so the "Porta" item shows the
            // chosen port even if the start below throws.
            AtualizarMenuContexto();
            try
            {
                m_SignalRHub = WebApp.Start<Startup>(URL);
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Metódo que verifica se a porta está disponibilizada para uso
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        private bool CheckAvailableServerPort(int port)
        {
            bool isAvailable = true;

            // Evaluate current system tcp listeners. This is the same information provided
            // by the netstat command line application, just in .Net strongly-typed object
            // form.  We will look through the list, and if the port we would like to use
            // is occupied, we will set isAvailable to false.
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            // Only listening sockets are compared, by port number alone, whatever local address
            // they are bound to.
            foreach (var item in ipGlobalProperties.GetActiveTcpListeners())
            {
                if (item.Port == port)
                {
                    isAvailable = false;
                    break;
                }
            }

            return isAvailable;
        }
        /// <summary>
        /// metódo que atualiza o menu de contexto do Windows
        /// </summary>
        private void AtualizarMenuContexto()
        {
           
            trayIcon.ContextMenu = new ContextMenu(new MenuItem[] {
                new MenuItem(   "Porta " + new Uri(this.URL).Port.ToString(), this.DoNothing),
                new MenuItem(   "Versão 2.1", this.DoNothing),
                new MenuItem(   "Sair", this.Exit)             
            });

        }
        /// <summary>
        /// para diferenciar as operações no menu de contexto
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DoNothing(object sender, EventArgs e)
        {
            
        }
        /// <summary>
        /// metódo que faz sair da aplicação
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit(object sender, EventArgs e)
        {
            // Hiding the icon before exiting keeps it from lingering in the notification area.
            trayIcon.Visible = false;
            Application.Exit();
        }

        private void OnApplicationExit(object o, EventArgs e)
        {
            // m_SignalRHub stays null when WebApp.Start threw, hence the null-conditional call.
            m_SignalRHub?.Dispose();
        }


    }
}
