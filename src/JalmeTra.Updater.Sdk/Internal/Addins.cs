/*
 * Add-in client over HttpClient: reads come from GetApi under the endpoint "v1/Addins", create and
 * update send multipart form data carrying the add-in fields plus the icon file, and delete goes
 * to "v1/Addins/{id}". Version calls are handed to a ToolVersionApi that shares the same client
 * and endpoint, so they land under "v1/Addins/{id}/versions".
 */
using BimLab.Api.Sdk.Utils;
using JalmeTra.Updater.Dto;
using JalmeTra.Updater.Dto.Abstractions;
using JalmeTra.Updater.Dto.Addins;
using JalmeTra.Updater.Dto.Versions;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace JalmeTra.Updater.Sdk.Internal;

internal class Addins
	: GetApi<AddinDto, CreateUpdateAddinDto>, IAddins
{
	private readonly ToolVersionApi _toolVersionApi;

	public Addins(HttpClient client)
		: base(client)
	{
		// BaseEndpoint is already set by the base constructor at this point, which lets the
		// version helper build its routes from it.
		_toolVersionApi = new(BaseEndpoint, client);
	}

	public Task<BaseDto> Add(CreateUpdateAddinDto dto, string iconPath)
	{
		// The icon file is opened while building the content, so a missing path throws from this
		// call before any request is made.
		var content = CreateContent(dto, iconPath);
		return HttpClientUtils.PostDataAsync<BaseDto>(Client, BaseEndpoint ?? "", content);
	}

	public Task Update(long id, CreateUpdateAddinDto dto, string iconPath)
	{
		var content = CreateContent(dto, iconPath);

		return HttpClientUtils.PatchDataAsync(Client, $"{BaseEndpoint}/{id}", content);
	}

	public Task Delete(long id)
	{
		return HttpClientUtils.DeleteDataAsync(Client, $"{BaseEndpoint}/{id}");
	}

	public Task UploadVersion(long id, CreateUpdateVersionDto versionData, string packagePath)
	{
		return _toolVersionApi.UploadVersion(id, versionData, packagePath);
	}

	public Task<VersionDto> GetActualVersion(long id)
	{
		return _toolVersionApi.GetActualVersion(id);
	}

	public Task<IReadOnlyCollection<VersionDto>> GetVersions(long id, int skip = 0, int limit = 20)
	{
		return _toolVersionApi.GetVersions(id, skip, limit);
	}

	private MultipartFormDataContent CreateContent(CreateUpdateAddinDto dto, string iconPath)
	{
		var result = new MultipartFormDataContent
		{
			{ new StringContent(dto.Name), "Name" },
			{ new StringContent(dto.Title), "Title" },
			{ new StringContent(dto.Description), "Description" },
			{ new StringContent(dto.IsExternalTool.ToString()), "IsExternalTool" },
			{ new StringContent(dto.AppType.ToString()), "AppType" },
			{ new StreamContent(File.OpenRead(iconPath)), "file", Path.GetFileName(iconPath) },
		};

		// Product is optional: a null, empty or whitespace value leaves the field out of the form.
		if (!string.IsNullOrWhiteSpace(dto.Product))
		{
			result.Add(new StringContent(dto.Product), "Product");
		}

		return result;
	}
}
