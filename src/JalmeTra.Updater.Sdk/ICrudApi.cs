/*
 * Adds create, update by id and delete by id to the read operations of IGetApi.
 */
using JalmeTra.Updater.Dto.Abstractions;
using System.Threading.Tasks;

namespace JalmeTra.Updater.Sdk;

public interface ICrudApi<TDto, in TCreateUpdateDto> : IGetApi<TDto, TCreateUpdateDto>
	where TDto : BaseDto
{
	Task<BaseDto> Add(TCreateUpdateDto dto);
	Task Update(long id, TCreateUpdateDto dto);

	Task Delete(long id);
}
