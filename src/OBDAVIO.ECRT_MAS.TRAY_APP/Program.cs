/*
 * Runs OBDAVIOTrayApp in the Windows Forms message loop on a single-threaded apartment thread
 * until it exits.
 */
namespace OBDAVIO.ECRT_MAS.TRAY_APP
{
    /// <summary>
    /// Início do programa
    /// </summary>
    static class Program
    {
        [System.STAThread]
        static void Main()
        {
            System.Windows.Forms.Application.Run(new OBDAVIOTrayApp());
        }
    }
}
