/*
 * WebClient that sets a timeout in milliseconds (5000 by default) on every WebRequest it creates,
 * with UTF-8 text encoding by default.
 */
using System;
using System.Net;
using System.Text;

namespace Launcher.Internal.Model.Types;

internal class XWebClient : WebClient
{
    public int Timeout { get; set; }

    public XWebClient()
    {
        this.Timeout = 5000;
        this.Encoding = Encoding.UTF8;
    }

    public XWebClient(int timeout)
    {
        // This constructor sets only the timeout, so Encoding stays at the WebClient default.
        this.Timeout = timeout;
    }

    protected override WebRequest GetWebRequest(Uri uri)
    {
        var request = base.GetWebRequest(uri);

        request.Timeout = this.Timeout;

        return request;
    }
}
