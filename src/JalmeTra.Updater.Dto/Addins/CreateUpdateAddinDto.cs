using JalmeTra.Updater.Dto.Enums;

namespace JalmeTra.Updater.Dto.Addins
{
    /// <summary>
    /// Input for creating or changing an add-in. It has the fields of AddinDto without Id, Created
    /// or IconUrl; the icon travels as a file beside it.
    /// </summary>
    public class CreateUpdateAddinDto
    {
        /// <summary>
        /// Имя аддина
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Отображаемый заголовок
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Описание аддина
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Является ли аддин отдельным приложением
        /// </summary>
        public bool IsExternalTool { get; set; }

        /// <summary>
        /// Тип приложения
        /// </summary>
        public AppType AppType { get; set; }

        /// <summary>
        /// Имя продукта
        /// </summary>
        public string Product { get; set; }
    }
}
