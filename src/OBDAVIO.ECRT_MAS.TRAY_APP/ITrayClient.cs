namespace OBDAVIO.ECRT_MAS.TRAY_APP
{
    /// <summary>
    /// Métodos do Javascript que o TrayHub chama: nenhum
    /// </summary>
    public interface ITrayClient
    {
    }
}
