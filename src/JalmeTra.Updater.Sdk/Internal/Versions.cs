/*
 * Wraps the v1/Versions HTTP endpoints: updating or deleting a version by id, and downloading its
 * package. A download reads the response headers first and takes the file name from
 * Content-Disposition. It then copies the body into memory chunk by chunk, raising ProgressChanged
 * after each chunk with the bytes read so far and, when the length is known, a percentage.
 * Handlers are called synchronously inside the read loop.
 */
using BimLab.Api.Sdk.Exceptions;
using BimLab.Api.Sdk.Utils;

using JalmeTra.Updater.Dto.Versions;
using JalmeTra.Updater.Sdk.Events;

using System;
using System.Buffers;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;

namespace JalmeTra.Updater.Sdk.Internal
{
    internal class Versions : IVersions
    {
        private readonly HttpClient _client;

        public Versions(HttpClient client)
        {
            _client = client;
            // Relative path; requests resolve against the HttpClient's BaseAddress, and ids are
            // appended as v1/Versions/{id}.
            BaseEndpoint = "v1/Versions";
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        protected string BaseEndpoint { get; }

        public Task UpdateVersion(long id, CreateUpdateVersionDto data)
        {
            var contents = data.ToJsonContent();
            return _client.PatchDataAsync($"{BaseEndpoint}/{id}", contents);
        }

        public Task DeleteVersion(long id)
        {
            return _client.DeleteDataAsync($"{BaseEndpoint}/{id}");
        }

        public async Task<FileData> DownloadPackage(long id, CancellationToken cancellationToken = default)
        {
            // ResponseHeadersRead returns once headers arrive, so the body is streamed below and
            // progress can be reported rather than buffered whole first.
            using var resp = await _client.GetAsync($"{BaseEndpoint}/{id}", HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            await resp.HandleErrorAsync();

            var contentDisposition = GetContentDisposition(resp);
            var file = await DownloadFileFromHttpResponseMessage(resp, cancellationToken);
            return new FileData(contentDisposition.FileName, file);
        }

        private static ContentDisposition GetContentDisposition(HttpResponseMessage resp)
        {
            try
            {
                // GetValues throws when the header is absent and Single throws when it is
                // repeated; these and an unparsable value all surface as a ClientException.
                return new ContentDisposition(resp.Content.Headers.GetValues("content-disposition").Single());
            }
            catch (Exception ex)
            {
                throw new ClientException("Не удалось получить данные файла.", ex, HttpStatusCode.BadRequest, null, null);
            }
        }

        private async Task<byte[]> DownloadFileFromHttpResponseMessage(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            var totalBytes = response.Content.Headers.ContentLength;
            using var contentStream = await response.Content.ReadAsStreamAsync();
            return await ProcessContentStream(totalBytes, contentStream, cancellationToken);
        }

        private async Task<byte[]> ProcessContentStream(long? totalDownloadSize, Stream contentStream, CancellationToken cancellationToken)
        {
            var totalBytesRead = 0L;
            var isMoreToRead = true;
            // Aims at about a hundred progress events: a 1,000,000-byte body gives 10,000-byte
            // chunks, while an unknown length or one under 100 bytes falls back to 81920.
            var chunkSize = totalDownloadSize != null && totalDownloadSize >= 100 ? totalDownloadSize / 100 : 81920;

            var buffer = ArrayPool<byte>.Shared.Rent((int)chunkSize);
            using var memoryStream = new MemoryStream();
            do
            {
                // Rent may return a larger array than requested, so reads use buffer.Length rather
                // than chunkSize.
                var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                // Zero bytes marks end of stream; continue jumps to the loop condition, which now
                // stops the loop.
                if (bytesRead == 0)
                {
                    isMoreToRead = false;
                    continue;
                }
                await memoryStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);

                totalBytesRead += bytesRead;
                TriggerProgressChanged(totalDownloadSize, totalBytesRead);
            } while (isMoreToRead);

            ArrayPool<byte>.Shared.Return(buffer);

            return memoryStream.ToArray();
        }

        private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
        {
            double? progressPercentage = null;
            if (totalDownloadSize.HasValue)
            {
                // For example, 2,500 of 10,000 bytes gives 25; the value stays null when the
                // server sent no length.
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);
            }

            var args = new ProgressChangedEventArgs(totalDownloadSize, totalBytesRead, progressPercentage);
            ProgressChanged?.Invoke(this, args);
        }
    }
}
