/*
 * Read calls for a resource whose endpoint comes from the runtime class name; subclasses reuse
 * Client and BaseEndpoint for their own requests.
 */
using BimLab.Api.Sdk.Utils;
using JalmeTra.Updater.Dto;
using JalmeTra.Updater.Dto.Abstractions;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace JalmeTra.Updater.Sdk.Internal;

internal abstract class GetApi<TDto, TCreateUpdateDto>
	: IGetApi<TDto, TCreateUpdateDto>
	where TDto : BaseDto
{
	protected GetApi(HttpClient client)
	{
		Client = client;
		// GetType() returns the derived class, so Products yields "v1/Products" and Users yields
		// "v1/Users"; renaming a subclass changes its route.
		BaseEndpoint = $"v1/{GetType().Name}";
	}

	protected HttpClient Client { get; }
	protected string BaseEndpoint { get; }

	public async Task<IReadOnlyCollection<TDto>> Get(SearchDataQueryDto? getQuery)
	{
		return await HttpClientUtils.GetDataAsync<IReadOnlyCollection<TDto>>(Client, BaseEndpoint + HttpClientUtils.ToQueryString(getQuery));
	}

	public async Task<TDto> Get(long id)
	{
		return await HttpClientUtils.GetDataAsync<TDto>(Client, $"{BaseEndpoint}/{id}");
	}

	public async Task<IReadOnlyCollection<TDto>> GetAll()
	{
		return await HttpClientUtils.GetDataAsync<TDto[]>(Client, BaseEndpoint + "/all");
	}
}
