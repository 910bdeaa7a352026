namespace JalmeTra.Updater.Dto
{
    /// <summary>
    /// Sign-in settings handed to a client. Each value is kept as given, with no default, so an
    /// unset property stays null.
    /// </summary>
    public class AuthSettingsDto
    {
        /// <summary>
        /// Адрес сервера
        /// </summary>
        public string ClientHost { get; set; }

        /// <summary>
        /// Путь для получения токена
        /// </summary>
        public string TokenEndpointPath { get; set; }

        /// <summary>
        /// Конечная точка для выполнения входа
        /// </summary>
        public string LoginEndpoint { get; set; }

        /// <summary>
        /// Конечная точка для обновления токена
        /// </summary>
        public string RefreshEndpoint { get; set; }

        /// <summary>
        /// разрешения API
        /// </summary>
        public string ApiScope { get; set; }
    }
}
