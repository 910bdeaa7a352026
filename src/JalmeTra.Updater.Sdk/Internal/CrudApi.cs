/*
 * JSON-based create, update and delete for a resource, layered on the endpoint and client from
 * GetApi; Products, Roles and Users use it as is, and the methods are virtual so a subclass can
 * replace them.
 */
using BimLab.Api.Sdk.Utils;
using JalmeTra.Updater.Dto.Abstractions;
using System.Net.Http;
using System.Threading.Tasks;

namespace JalmeTra.Updater.Sdk.Internal;

internal abstract class CrudApi<TDto, TCreateUpdateDto>
	: GetApi<TDto, TCreateUpdateDto>, ICrudApi<TDto, TCreateUpdateDto>
	where TDto : BaseDto
{
	protected CrudApi(HttpClient client)
		: base(client)
	{
	}

	public virtual Task<BaseDto> Add(TCreateUpdateDto dto)
	{
		var content = HttpClientUtils.ToJsonContent(dto);
		return HttpClientUtils.PostDataAsync<BaseDto>(Client, BaseEndpoint ?? "", content);
	}

	public virtual Task Update(long id, TCreateUpdateDto dto)
	{
		var content = HttpClientUtils.ToJsonContent(dto);
		// Updates are sent with PATCH to "{BaseEndpoint}/{id}", for example "v1/Roles/3".
		return HttpClientUtils.PatchDataAsync(Client, $"{BaseEndpoint}/{id}", content);
	}

	public virtual Task Delete(long id)
	{
		return HttpClientUtils.DeleteDataAsync(Client, $"{BaseEndpoint}/{id}");
	}
}
