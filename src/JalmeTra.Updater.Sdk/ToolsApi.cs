/*
 * Entry point that hands out endpoint wrappers sharing one HttpClient.
 */
using System.Net.Http;

using JalmeTra.Updater.Sdk.Internal;

namespace JalmeTra.Updater.Sdk
{
    public class ToolsApi
    {
        private readonly HttpClient _client;

        public ToolsApi(HttpClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Each access builds a new wrapper, so handlers attached to one Versions instance are not
        /// seen by the next access.
        /// </summary>
        public IAddins Addins => new Addins(_client);

        public IVersions Versions => new Versions(_client);

        public IUsers Users => new Users(_client);

        public IRoles Roles => new Roles(_client);

        public IProducts Products => new Products(_client);
    }
}
