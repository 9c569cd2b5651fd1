// Stand-in for the RTC service (the servers behind the Agora and TRTC SDKs; neither is here): a
// room that is joined holds the users that the server stand-in (HOTFIX_SERVER, stubs/Server)
// lists for it, one user id a line, at /rtc/<room>; none of them sends media. With HOTFIX_SERVER
// unset there is no service and a join is not answered with a room.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace RtcService
{
    /// <summary>The rooms of the RTC service.</summary>
    public static class RtcRoom
    {
        private static readonly HttpClient sHttp = new HttpClient();

        /// <summary>Whether there is a service to join rooms at (HOTFIX_SERVER is set).</summary>
        public static bool Reachable
        {
            get { return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("HOTFIX_SERVER")); }
        }

        /// <summary>
        /// Asks the service who else is in <paramref name="room"/>; <paramref name="done"/> gets
        /// their ids (none when the service lists nobody), on a thread of the pool.
        /// </summary>
        public static void Members(string room, Action<string[]> done)
        {
            string server = Environment.GetEnvironmentVariable("HOTFIX_SERVER");
            Task.Run(async () =>
            {
                var ids = new List<string>();
                try
                {
                    Uri url = new Uri(new Uri(server), "/rtc/" + Uri.EscapeDataString(room));
                    using (HttpResponseMessage answer = await sHttp.GetAsync(url))
                    {
                        if (answer.IsSuccessStatusCode)
                        {
                            foreach (string line in (await answer.Content.ReadAsStringAsync()).Split('\n'))
                            {
                                if (line.Trim().Length > 0)
                                {
                                    ids.Add(line.Trim());
                                }
                            }
                        }
                    }
                }
                catch (HttpRequestException e)
                {
                    Console.WriteLine("[RTC] room " + room + ": " + e.Message);
                }
                done(ids.ToArray());
            });
        }
    }
}
