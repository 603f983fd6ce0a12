/*
 * Extension methods that send a 200 OK reply on an HttpListenerResponse from a string, a byte
 * array or a file. Each sets the status and Content-Length before writing to the output stream,
 * and none of them closes the response or its stream.
 */
using System.Net;
using System.Text;
using System.IO;
using System.Threading;

public static class ResponseExtension
{
    public static void WriteString(this HttpListenerResponse response, string input, string type = "text/plain")
    {
        response.StatusCode = (int)HttpStatusCode.OK;
        response.StatusDescription = "OK";

        // A null or empty string still sets the status but writes no body, content length or
        // content type.
        if (!string.IsNullOrEmpty(input))
        {
            var bytes = Encoding.UTF8.GetBytes(input);
            response.ContentLength64 = bytes.Length;
            response.ContentType = type;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }

    public static void WriteBytes(this HttpListenerResponse response, byte[] bytes)
    {
        response.StatusCode = (int)HttpStatusCode.OK;
        response.StatusDescription = "OK";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes, 0, bytes.Length);
    }

    public static void WriteFile(this HttpListenerResponse response, string path, string type = "application/octet-stream", bool download = false)
    {
        // File.OpenRead throws before any header is set if the file cannot be opened, so the
        // status is left untouched.
        using (var fs = File.OpenRead(path))
        {
            response.StatusCode = (int)HttpStatusCode.OK;
            response.StatusDescription = "OK";
            response.ContentLength64 = fs.Length;
            response.ContentType = type;

            if (download)
            {
                response.AddHeader("Content-disposition", string.Format("attachment; filename={0}", Path.GetFileName(path)));
            }

            const int bufferSize = 1024 * 64; // 64KB

            byte[] buffer = new byte[bufferSize];
            int bytes;

            // Copies in 64 KB chunks; the last read usually returns fewer bytes, and only that
            // count is written.
            while ((bytes = fs.Read(buffer, 0, buffer.Length)) > 0)
            {
                // HACK - Without this sleep, the outputstream would end up locking the application - better way?
                Thread.Sleep(0);
                response.OutputStream.Write(buffer, 0, bytes);
            }
        }
    }
}
