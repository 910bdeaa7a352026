namespace JalmeTra.Updater.Dto
{
    /// <summary>
    /// Paging and search input. Limit defaults to 20 and Skip to 0, so a query with nothing set
    /// asks for the first 20 records.
    /// </summary>
    public class SearchDataQueryDto
    {
        /// <summary>
        /// Количество возвращаемых записей
        /// </summary>
        public int Limit { get; set; } = 20;

        /// <summary>
        /// Номер страницы
        /// </summary>
        public int Skip { get; set; } = 0;

        /// <summary>
        /// Строка поиска
        /// </summary>
        public string Search { get; set; } = string.Empty;
    }
}
