/*
 * Add-in client contract: reads and version calls are inherited, and Add and Update also take an
 * icon file path.
 */
using JalmeTra.Updater.Dto.Abstractions;
using JalmeTra.Updater.Dto.Addins;
using System.Threading.Tasks;

namespace JalmeTra.Updater.Sdk;

public interface IAddins :
	IGetApi<AddinDto, CreateUpdateAddinDto>,
	IToolVersion
{
	Task<BaseDto> Add(CreateUpdateAddinDto dto, string iconPath);
	Task Update(long id, CreateUpdateAddinDto dto, string iconPath);

	Task Delete(long id);
}
