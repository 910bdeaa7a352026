/*
 * Version calls for a tool given by id: upload a package file with its metadata, fetch the current
 * version, or page through versions with skip and limit.
 */
using JalmeTra.Updater.Dto.Versions;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace JalmeTra.Updater.Sdk;

public interface IToolVersion
{
	Task UploadVersion(long id, CreateUpdateVersionDto versionData, string packagePath);
	Task<VersionDto> GetActualVersion(long id);
	Task<IReadOnlyCollection<VersionDto>> GetVersions(long id, int skip = 0, int limit = 20);
}
