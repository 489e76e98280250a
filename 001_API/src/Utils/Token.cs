/*
 * Fetches a reply from a device's log CGI over HTTP with credentials and rewrites its "key=value"
 * lines as a JSON object. That object is then deserialized into a TokenResponse. Any failure along
 * the way becomes one HttpRequestException.
 */
using System.Net;
using Newtonsoft.Json;

using API.Models;

namespace API.Utils;

public class Token
{
    /// <summary>
    /// Lines are split on CRLF and at the first "=", and both sides are trimmed. Later duplicate
    /// keys overwrite earlier ones, and lines without "=" are dropped. "Count=5\r\nToken=12"
    /// becomes {"Count": "5", "Token": "12"}.
    /// </summary>
    static string ConvertResponseToJson(string response)
    {
        var lines = response.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        var keyValues = new Dictionary<string, string>();

        foreach (var line in lines)
        {
            var parts = line.Split('=', 2);
            if (parts.Length == 2)
            {
                var key = parts[0].Trim();
                var value = parts[1].Trim();
                keyValues[key] = value;
            }
        }

        var jsonOutput = "{\n";
        foreach (var kvp in keyValues)
        {
            jsonOutput += $"  {JsonConvert.ToString(kvp.Key)}: {JsonConvert.ToString(kvp.Value)},\n";
        }

        // Strips the last entry's trailing comma; with no entries the result is "{\n}", which
        // leaves both fields null.
        jsonOutput = jsonOutput.TrimEnd(',', '\n') + "\n}";
        return jsonOutput;
    }

    public TokenResponse Dahua(DahuaDevice param)
    {
        try{
            var uri = "http://" + param.Ip + "/cgi-bin/log.cgi?action=" + param.Action;
            using (WebClient client = new WebClient())
            {
                client.Credentials = new NetworkCredential(param.Username, param.Password);

                byte[] responseBytes = client.DownloadData(uri);

                string formattedResponse = ConvertResponseToJson(System.Text.Encoding.UTF8.GetString(responseBytes));

                var output = JsonConvert.DeserializeObject<TokenResponse>(formattedResponse);

                return output;
            }
        } catch(Exception error){
            // The message embeds the full text of the caught exception, whatever its source.
            throw new HttpRequestException($"Failed to get security token. Status Code: {error}");
        }
    }
    
}
