using Chronicle.Common;
using Chronicle.Model;
using Chronicle.Model.Mongo;
using Chronicle.Model.Sql;
using HealthyPlusModel;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MongoDB.Driver;
using System.Diagnostics;
using System.Net.Http.Headers;
using System.Text;


namespace Chronicle.Services
{
    /// <summary>
    /// Sends outgoing requests and records each call's request, response, status and duration in
    /// both stores.
    /// </summary>
    public class ExternalApiLoggingService : ChronicleBaseService, IExternalApiLoggingService
    {
        private readonly HttpClient _httpClient;

        private long correlationId;
        private long nextCorrelationId;

        public ExternalApiLoggingService(IErrorLoggingService errorLogger, IHttpContextAccessor httpContextAccessor, IOptions<ChronicleOptions> options, SqlLoggingDbContext context, IHttpClientFactory httpClientFactory, HealthyPlusContext db) : base(errorLogger, httpContextAccessor, options, context, db)
        {
            _httpClient = httpClientFactory.CreateClient();
        }

        public Task<HttpResponseMessage> LogAsync(HttpRequestMessage request, string source)
        {
            return LogAsync(
                request,
                () => _httpClient.SendAsync(request),
                source
            );
        }

        /// <summary>
        /// Accepts a custom send delegate. Exceptions thrown by it reach the caller and no entry is
        /// written.
        /// </summary>
        public async Task<HttpResponseMessage> LogAsync(HttpRequestMessage request, Func<Task<HttpResponseMessage>> send,string source)
        {
            var context = _httpContextAccessor.HttpContext;

            // Worked out for each call, so two calls never share a follow-up number. With a newest
            // external call number of 7, this call gets 8.
            correlationId = _context.SqlExternalApiLogs.Any() ? _context.SqlExternalApiLogs.OrderByDescending(s => s.SqlExternalApiLogId).Select(s => s.CorrelationId).First() : 0;
            nextCorrelationId = CommonFunctions.NextCorrelationId<SqlExternalApiLog>(_context, correlationId);

            var stopwatch = Stopwatch.StartNew();

            string requestBody = null;
            if (request.Content != null)
            {
                // Reading the body uses up the content, so it is rebuilt below to keep the request
                // sendable.
                requestBody = await request.Content.ReadAsStringAsync();

                // Re-add the content because it's consumed
                var mediaType = request.Content.Headers.ContentType?.MediaType ?? "application/json";
                var charset = request.Content.Headers.ContentType?.CharSet;

                // The body is encoded in its original charset, or UTF-8 without one. The original
                // charset header is put back only when one was set.
                var newContent = new StringContent(requestBody ?? string.Empty, string.IsNullOrWhiteSpace(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset.Trim('"')), mediaType);

                if (!string.IsNullOrWhiteSpace(charset))
                {
                    newContent.Headers.ContentType = new MediaTypeHeaderValue(mediaType)
                    {
                        CharSet = charset
                    };
                }

                request.Content = newContent;
            }

            var mongoLog = new MongoExternalApiLog()
            {
                RequestHeaders = request.Headers.ToString(),
                RequestBody = requestBody
            };

            var sqlLog = new SqlExternalApiLog()
            {
                ClinicId = CommonFunctions.GetClinicId(context),
                Source = source??"Unknown",
                Date = DateTime.UtcNow,
                UserId = CommonFunctions.GetUserId(context),
                RequestUrl = request.RequestUri.ToString(),
                Method = request.Method.Method
            };

            // The stopwatch spans only this send, plus the body copying done above.
            var response = await send();

            stopwatch.Stop();

            string responseBody = null;

            // A failure while reading the response is ignored. The entry is still saved, with the
            // headers or body left empty.
            try
            {
                mongoLog.ResponseHeaders = response.Headers.ToString();

                if (response.Content != null)
                {
                    responseBody = await response.Content.ReadAsStringAsync();

                    // Re-add content
                    var newContent = new ByteArrayContent(await response.Content.ReadAsByteArrayAsync());
                    foreach (var header in response.Content.Headers)
                        newContent.Headers.TryAddWithoutValidation(header.Key, header.Value);

                    // The response content is replaced, with its bytes and headers as they came, so
                    // the caller can still read the body.
                    response.Content = newContent;
                }

                mongoLog.ResponseBody = responseBody;
            }
            catch { }

            sqlLog.StatusCode = (int)response.StatusCode;
            sqlLog.Duration = stopwatch.ElapsedMilliseconds;

            // Failures while saving are ignored and the response is returned anyway. If the table
            // write fails, the document is not written, and the row is let go so that later saves
            // in this context do not try it again.
            try
            {
                await SaveToSqlAsync(sqlLog);
                await SaveToMongoAsync(mongoLog);
            }
            catch
            {
                _context.Entry(sqlLog).State = EntityState.Detached;
            }

            return response;
        }

        async Task SaveToSqlAsync(SqlExternalApiLog log)
        {
            log.CorrelationId = nextCorrelationId;
            _context.SqlExternalApiLogs.Add(log);
            await _context.SaveChangesAsync();

        }

        async Task SaveToMongoAsync(MongoExternalApiLog log)
        {
            log.CorrelationId = nextCorrelationId;
            await _externalApiCollection.InsertOneAsync(log);
        }
    }
}
