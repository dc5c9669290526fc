namespace OBDAVIO.ECRT_MAS.TRAY_APP
{
    using System.Windows.Forms;

    /// <summary>
    /// Início do programa
    /// </summary>
    static class Program
    {
        [System.STAThread]
        static void Main()
        {
            Application.Run(new OBDAVIOTrayApp());
        }
    }
}
