using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace InstallerUX
{
    /// <summary>
    /// Queues message factories and posts their messages as JSON when SendAll is called.
    /// </summary>
    public class MessageSender
    {
        private List<IHttpMessageFactory> mFactories = new List<IHttpMessageFactory>();

        public void SendLater(IHttpMessageFactory factory)
        {
            mFactories.Add(factory);
        }

        /// <summary>
        /// Posts every queued message that is ready; a failed post does not stop the others.
        /// </summary>
        public void SendAll()
        {
            var serializer = new JavaScriptSerializer();
            foreach (var factory in mFactories)
            {
                try
                {
                    if (!factory.HasMessage())
                        continue;

                    byte[] body = Encoding.UTF8.GetBytes(serializer.Serialize(factory.GetMessage()));
                    var request = (HttpWebRequest)WebRequest.Create(factory.GetURL());
                    request.Method = "POST";
                    request.ContentType = "application/json";
                    foreach (string header in factory.GetAdditionalHeaders())
                    {
                        request.Headers.Add(header);
                    }
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                    request.GetResponse().Close();
                }
                catch
                {
                    // ignored: the next message is still sent
                }
            }
        }
    }
}
