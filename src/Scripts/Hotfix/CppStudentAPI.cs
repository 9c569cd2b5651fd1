using System;
using System.Text;
using System.Threading.Tasks;
using HTTP;
using Scripts.Application.Models;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The student code-run API of the C++ IDE: posts a JSON body to a path on the HTTP gateway
    /// (<see cref="GlobalSettings.HttpGatewayUrl"/>) and completes with the answer's text. A
    /// missing answer or a status outside 2xx fails the task with an <see cref="ApiException"/>.
    /// </summary>
    public static class CppStudentAPI
    {
        public static async Task<string> POST(string path, string body)
        {
            var response = await HttpRequest.Instance.SendRequestAsync(GlobalSettings.HttpGatewayUrl + path,
                HTTPMethods.Post, body, HttpRequest.DefaultContentType);
            if (response == null)
            {
                throw new ApiException(0, "no response", string.Empty);
            }
            string text = response.DataAsText ?? string.Empty;
            if (response.StatusCode < 200 || response.StatusCode >= 300)
            {
                throw new ApiException(response.StatusCode, response.Message, text);
            }
            return text;
        }
    }
}
