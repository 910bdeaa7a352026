namespace JalmeTra.Updater.Dto.Products
{
    /// <summary>
    /// Input for creating or changing a product. It has the same fields as ProductDto, without Id
    /// or Created.
    /// </summary>
    public class CreateUpdateProductDto
    {
        /// <summary>
        /// Имя продукта
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Ссылка на сайт продукта
        /// </summary>
        public string WebSite { get; set; }

        /// <summary>
        /// Telegram группы безопасности продукта
        /// </summary>
        public string Telegram { get; set; }
    }
}
