/*
 * Defines the long Id and Created timestamp that derived DTOs inherit through a shared interface.
 */
using System;

namespace JalmeTra.Updater.Dto.Abstractions
{
    public interface IBaseDto
    {
        long Id { get; set; }
        DateTime Created { get; set; }
    }
    public class BaseDto : IBaseDto
    {
        public long Id { get; set; }
        public DateTime Created { get; set; }
    }
}
