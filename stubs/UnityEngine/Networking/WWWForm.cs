// Stand-in for the Unity engine: WWWForm, a form body: URL-encoded fields, or multipart/form-data once
// binary data is added.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Stores fields as UTF-8 bytes and builds the body on each read of data. The body is
    /// url-encoded pairs joined by &amp;, or, after any AddBinaryData call, multipart parts split
    /// by the boundary that headers reports.
    /// </summary>
    public class WWWForm
    {
        private readonly List<(string name, byte[] value, string fileName, string mimeType)> fields = new List<(string, byte[], string, string)>();
        private readonly string boundary = "----form" + System.Guid.NewGuid().ToString("N");
        private bool multipart;

        public void AddField(string fieldName, string value) => fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            fields.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            { "Content-Type", multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" },
        };

        public byte[] data
        {
            get
            {
                MemoryStream body = new MemoryStream();
                void Write(string s)
                {
                    byte[] b = Encoding.UTF8.GetBytes(s);
                    body.Write(b, 0, b.Length);
                }
                for (int i = 0; i < fields.Count; i++)
                {
                    var f = fields[i];
                    if (!multipart)
                    {
                        Write((i > 0 ? "&" : "") + WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(f.value)));
                        continue;
                    }
                    Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"");
                    Write(f.fileName == null ? "\r\n" : "; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType + "\r\n");
                    Write("\r\n");
                    body.Write(f.value, 0, f.value.Length);
                    Write("\r\n");
                }
                if (multipart)
                {
                    Write("--" + boundary + "--\r\n");
                }
                return body.ToArray();
            }
        }
    }
}
