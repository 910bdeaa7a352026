using JalmeTra.Updater.Dto.Abstractions;

namespace JalmeTra.Updater.Dto.Products
{
    /// <summary>
    /// A stored product. AddinDto.Product refers to it by name, as a plain string.
    /// </summary>
    public class ProductDto : BaseDto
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
