namespace JalmeTra.Updater.Dto.Versions
{
    /// <summary>
    /// Input for creating or changing a version. Id and Created are not here; those come only with
    /// VersionDto.
    /// </summary>
    public class CreateUpdateVersionDto
    {
        /// <summary>
        /// Тип обновления
        /// 0 - Release - релиз
        /// 1 - Hotfix - экстренные исправления
        /// 2 - ReleaseCandidate - кандидат, бета версия, перед релизом
        /// </summary>
        public VersionType Type { get; set; }

        /// <summary>
        /// Номер версии
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Примечание к обновлению
        /// </summary>
        public string ReleaseNotes { get; set; }
    }
}
