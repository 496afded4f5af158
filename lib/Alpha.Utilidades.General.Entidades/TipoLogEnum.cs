namespace Alpha.Utilidades.General.Entidades.WebService.Enums
{
    /// <summary>
    /// Level of a log entry; LogUtil logs at the log4net level of the same name.
    /// </summary>
    public enum TipoLogEnum
    {
        Error
    }
}
