namespace OBDAVIO.ECRT_MAS.TRAY_APP.Properties
{
    /// <summary>
    /// Recursos embutidos (Icon.png: ícone em branco provisório)
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each access builds a new Bitmap that the caller must dispose.
        /// </summary>
        internal static System.Drawing.Bitmap Icon => new System.Drawing.Bitmap(typeof(Resources), "Icon.png");
    }
}
