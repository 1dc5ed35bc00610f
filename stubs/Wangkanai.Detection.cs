// Stand-in for the package Wangkanai.Detection (it does not restore here): only the browser and
// platform names that Chronicle reads, worked out from the current request's User-Agent, with
// the names of HealthyPlusCore's BrowserEnum and PlatformEnum.
using Microsoft.AspNetCore.Http;

namespace Wangkanai.Detection.Services
{
    public interface IDetectionService
    {
        Detected Browser { get; }

        Detected Platform { get; }
    }

    public record Detected(string Name);

    public class DetectionService : IDetectionService
    {
        // Checked in order: Edge and Opera agents also name Chrome, and Chrome's names Safari.
        private static readonly (string Token, string Name)[] Browsers =
        {
            ("Edg", "Edge"), ("OPR", "Opera"), ("Chrome", "Chrome"), ("Firefox", "Firefox"),
            ("Safari", "Safari"), ("MSIE", "InternetExplorer"), ("Trident", "InternetExplorer")
        };

        // Android agents also name Linux, and iPhone ones Mac OS.
        private static readonly (string Token, string Name)[] Platforms =
        {
            ("Android", "Android"), ("iPhone", "iOS"), ("iPad", "iOS"), ("Windows", "Windows"),
            ("Mac OS", "Mac"), ("Linux", "Linux")
        };

        private readonly IHttpContextAccessor _accessor;

        public DetectionService(IHttpContextAccessor accessor)
        {
            _accessor = accessor;
        }

        public Detected Browser => new(Find(Browsers));

        public Detected Platform => new(Find(Platforms));

        private string Find((string Token, string Name)[] names)
        {
            var userAgent = _accessor.HttpContext?.Request.Headers.UserAgent.ToString() ?? "";
            return names.FirstOrDefault(n => userAgent.Contains(n.Token)).Name ?? "Others";
        }
    }
}
