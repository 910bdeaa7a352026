/*
 * Read operations shared by the resource clients: a filtered search, a lookup by numeric id, and a
 * listing of all items.
 */
using JalmeTra.Updater.Dto;
using JalmeTra.Updater.Dto.Abstractions;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace JalmeTra.Updater.Sdk;

public interface IGetApi<TDto, in TCreateUpdateDto>
	where TDto : BaseDto
{
	Task<IReadOnlyCollection<TDto>> Get(SearchDataQueryDto? getQuery);

	Task<TDto> Get(long id);

	Task<IReadOnlyCollection<TDto>> GetAll();
}
