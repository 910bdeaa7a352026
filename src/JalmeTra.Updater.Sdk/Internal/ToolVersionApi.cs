/*
 * Version routes nested under a parent endpoint: upload posts multipart form data to
 * "{endpoint}/{id}/versions", the current version is read from "{endpoint}/{id}/versions/actual",
 * and listings pass skip and limit as a query string. It holds nothing but the client and endpoint
 * given to it, so Addins can hand it its own.
 */
using BimLab.Api.Sdk.Utils;
using JalmeTra.Updater.Dto.Versions;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace JalmeTra.Updater.Sdk.Internal;

public class ToolVersionApi : IToolVersion
{
	private readonly HttpClient _client;
	private readonly string? _baseEndpoint;
	public ToolVersionApi(string? baseEndpoint, HttpClient client)
	{
		_client = client;
		_baseEndpoint = baseEndpoint;
	}

	public Task UploadVersion(long id, CreateUpdateVersionDto versionData, string packagePath)
	{
		var content = CreateContent(versionData, packagePath);

		// The package file is opened in CreateContent, so a missing path throws from this call
		// before the request starts.
		return HttpClientUtils.PostDataAsync(_client, $"{_baseEndpoint}/{id}/versions", content);
	}

	public Task<VersionDto> GetActualVersion(long id)
	{
		return HttpClientUtils.GetDataAsync<VersionDto>(_client, $"{_baseEndpoint}/{id}/versions/actual");
	}

	public Task<IReadOnlyCollection<VersionDto>> GetVersions(long id,
		int skip = 0,
		int limit = 20)
	{
		var queryParams = new
		{
			skip,
			limit,
		};

		return HttpClientUtils.GetDataAsync<IReadOnlyCollection<VersionDto>>(_client,
			$"{_baseEndpoint}/{id}/versions{HttpClientUtils.ToQueryString(queryParams)}");
	}

	private MultipartFormDataContent CreateContent(CreateUpdateVersionDto versionData, string packagePath)
	{
		return new MultipartFormDataContent
		{
			{ new StringContent(versionData.Number), "Number" },
			{ new StringContent(versionData.ReleaseNotes), "ReleaseNotes" },
			{ new StringContent(versionData.Type.ToString()), "Type" },
			{ new StreamContent(File.OpenRead(packagePath)), "file", Path.GetFileName(packagePath) },
		};
	}
}
