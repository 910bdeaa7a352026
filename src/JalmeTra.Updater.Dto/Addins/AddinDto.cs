using JalmeTra.Updater.Dto.Abstractions;
using JalmeTra.Updater.Dto.Enums;

namespace JalmeTra.Updater.Dto.Addins
{
    /// <summary>
    /// A stored add-in. The product is held as a name, not an id.
    /// </summary>
    public class AddinDto : BaseDto
    {
        /// <summary>
        /// Имя аддина
        /// Example: UniversalMetal
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Отображаемый заголовок
        /// Example: Сборка модели арматуры
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Описание аддина
        /// Example: Описание аддина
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
        /// Адрес иконки
        /// Example: http://127.0.0.1/Revit-2013-2014_Files/PS_0213/icon_1.jpg
        /// </summary>
        public string IconUrl { get; set; }

        /// <summary>
        /// Имя продукта
        /// </summary>
        public string Product { get; set; }
    }
}
