using JalmeTra.Updater.Dto.Abstractions;
using System;

namespace JalmeTra.Updater.Dto.Versions
{
    /// <summary>
    /// A stored version as returned to clients, with Id and Created from BaseDto.
    /// </summary>
    public class VersionDto : BaseDto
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
