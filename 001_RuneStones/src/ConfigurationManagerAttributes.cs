namespace RuneStones
{
    /// <summary>
    /// Пометки параметра для менеджера настроек. Своя копия: Jotunn по IsAdminOnly
    /// отличает параметры сервера от параметров клиента.
    /// </summary>
    internal sealed class ConfigurationManagerAttributes
    {
        /// <summary>Параметр задаёт только администратор сервера.</summary>
        public bool? IsAdminOnly;
    }
}
